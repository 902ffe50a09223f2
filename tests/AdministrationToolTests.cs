using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Teltera.SG.ProtocolReporter3.Tests
{
    /// <summary>The admin tool, run through its own entry point as AdministrativeActions runs it.</summary>
    public class AdministrationToolTests
    {
        static readonly Assembly Tool = Assembly.Load("AdministrationTool");
        static readonly string PluginDir = Path.Combine(Path.GetDirectoryName(Tool.Location), "plugins");

        static int Run(params string[] args) => (int)Tool.EntryPoint.Invoke(null, new object[] { args });

        static string NewPluginFile(string name)
        {
            var dir = Directory.CreateTempSubdirectory().FullName;
            var path = Path.Combine(dir, name);
            File.WriteAllText(path, "plugin " + name);
            return path;
        }

        [Fact]
        public void InstallCopiesThePluginIntoPlugins()
        {
            Directory.CreateDirectory(PluginDir);
            var source = NewPluginFile("Install" + Guid.NewGuid().ToString("N") + ".dll");
            Assert.Equal(0, Run("--install-plugin", source));
            Assert.Equal("plugin " + Path.GetFileName(source), File.ReadAllText(Path.Combine(PluginDir, Path.GetFileName(source))));
        }

        [Fact]
        public void RemoveRenamesThePluginToUninstalled()
        {
            Directory.CreateDirectory(PluginDir);
            var installed = Path.Combine(PluginDir, "Remove" + Guid.NewGuid().ToString("N") + ".dll");
            File.WriteAllText(installed, "x");
            Assert.Equal(0, Run("--remove-plugin", installed));
            Assert.False(File.Exists(installed));
            Assert.True(File.Exists(installed + ".uninstalled"));
        }

        [Fact]
        public void WrongCallsFailWithExitCodeOne()
        {
            var source = NewPluginFile("Wrong.dll");
            Assert.Equal(1, Run());
            Assert.Equal(1, Run("--install-plugin"));
            Assert.Equal(1, Run("--install-plugin", "relative/Wrong.dll"));
            Assert.Equal(1, Run("--install-plugin", Path.Combine(Path.GetDirectoryName(source), "Missing.dll")));
            Assert.Equal(1, Run("--remove-plugin", source));
            Assert.Equal(1, Run("--unknown", source));
            Assert.False(File.Exists(Path.Combine(PluginDir, "Wrong.dll.uninstalled")));
            var log = Path.Combine(Path.GetDirectoryName(Tool.Location), "logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            Assert.Contains("AdministrationTool called with no command.", File.ReadAllText(log));
        }
    }
}
