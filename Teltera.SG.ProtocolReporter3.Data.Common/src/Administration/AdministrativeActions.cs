/*
 * Installs or removes plugin assemblies by starting a separate administration executable, found
 * beside this assembly, with elevation requested and a command-line switch that names the file.
 * Each call blocks until that process exits and reduces the outcome to a bool. The result is true
 * only for exit code 0. It is false for a non-zero code or for a start failure, which is logged.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Administration
{
	using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
	using System;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;

	public static class AdministrativeActions
	{
		/// <summary>
		/// Resolved on every access from the folder of the assembly that holds this class, so the
		/// tool has to sit next to it.
		/// </summary>
		private static string ADMIN_TOOL_EXE
		{
			get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "AdministrationTool.exe"); }
		}

		private static string PLUGIN_PATH
		{
			get { return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "plugins"); }
		}

		public static bool InstallNewPluginFile(string assemblyFile)
		{
			// The runas verb only works with UseShellExecute set to true. It asks Windows to start
			// the tool elevated, which can show a UAC prompt.
			var psi = new ProcessStartInfo(ADMIN_TOOL_EXE);
			psi.UseShellExecute = true;
			psi.Verb = "runas";
			// The full path is quoted so that a path containing spaces still reaches the tool as
			// one argument.
			psi.Arguments = string.Format("--install-plugin \"{0}\"", Path.GetFullPath(assemblyFile));
			LoggingWrapper.Info("Calling AdminTool with arguments: {0}", psi.Arguments);

			try
			{
				using (var p = System.Diagnostics.Process.Start(psi))
				{
					p.WaitForExit();

					return p.ExitCode == 0;
				}
			}
			catch (Win32Exception ex) //Win32Exception may occur if user cancels UAC operation
			{
				LoggingWrapper.Error("Admin plugin installation failed", ex);
				return false;
			}
			catch (SystemException ex)
			{
				// Win32Exception derives from SystemException, so its handler has to come first.
				// This handler logs any other system failure the same way.
				LoggingWrapper.Error("Admin plugin installation failed", ex);
				return false;
			}
		}

		public static bool RemoveInstalledPlugin(string fileFromPath)
		{
			var psi = new ProcessStartInfo(ADMIN_TOOL_EXE);
			psi.UseShellExecute = true;
			psi.Verb = "runas";

			var fileName = Path.GetFileName(fileFromPath);
			// Only the file name of the given path is kept and joined to the plugins folder. The
			// tool is therefore told to delete the installed copy, not the file at the caller's
			// path.
			var targetFile = Path.Combine(PLUGIN_PATH, fileName);

			psi.Arguments = string.Format("--remove-plugin \"{0}\"", Path.GetFullPath(targetFile));
			LoggingWrapper.Info("Calling AdminTool with arguments: {0}", psi.Arguments);

			try //Win32Exception may occur if user cancels UAC operation
			{
				using (var p = System.Diagnostics.Process.Start(psi))
				{
					p.WaitForExit();

					return p.ExitCode == 0;
				}
			}
			catch (Win32Exception ex)
			{
				LoggingWrapper.Error("Admin plugin removal failed", ex);
				return false;
			}
			catch (SystemException ex)
			{
				LoggingWrapper.Error("Admin plugin removal failed", ex);
				return false;
			}
		}
	}
}
