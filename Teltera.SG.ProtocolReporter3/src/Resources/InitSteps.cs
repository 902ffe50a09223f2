using System.Resources;
using System.Runtime.CompilerServices;

namespace Teltera.SG.ProtocolReporter3.Resources
{
    /// <summary>
    /// Captions of the startup steps shown on the splash screen, read from InitSteps.resx.
    /// </summary>
    internal static class InitSteps
    {
        private static readonly ResourceManager ResourceManager = new ResourceManager("Teltera.SG.ProtocolReporter3.Resources.InitSteps", typeof(InitSteps).Assembly);

        private static string Get([CallerMemberName] string name = null)
        {
            return ResourceManager.GetString(name);
        }

        public static string InitDatabase => Get();
        public static string InitHelpers => Get();
        public static string InitLookups => Get();
        public static string InitSearch => Get();
        public static string InitSettings => Get();
        public static string InitTemplate => Get();
        public static string LoadLookupData => Get();
        public static string LoadTemplates => Get();
        public static string LoadingHelp => Get();
        public static string OptimizeDatabase => Get();
        public static string OptimizeSearch => Get();
        public static string RebuildSearch => Get();
    }
}
