/*
 * Command-line tool that installs or removes a plugin file in the "plugins" folder beside the
 * running assembly, returning 0 on success and 1 on each handled failure. Main requires exactly
 * two arguments, an operation flag followed by an absolute path, and dispatches to InstallPlugin
 * or RemovePlugin. Installing copies the file in under a name that does not clash with an existing
 * one. Removing renames a file in the plugin folder to a ".dll.uninstalled" name, first deleting
 * any earlier file with that name. Failures are reported through LoggingWrapper.
 */
using System;
using System.IO;
using System.Linq;


namespace Teltera.SG.ProtocolReporter3.AdministrationTool {
  using System;
using System.IO;
using System.Linq;
using System.Reflection;

  internal class Program {
    static class ExitCodes   {
      /** Code returned on success, zero.  **/
      public const int SUCCESS = 0;
      /** Code returned if any error occurred, one. **/
      public const int ERROR = 1;
    }

    static class FunctionCodes {
      public const string INSTALL_PLUGIN = "--install-plugin";
      public const string REMOVE_PLUGIN = "--remove-plugin";
    }

    /// <summary>
    /// Recomputed on every read from the executing assembly's location; RemovePlugin compares
    /// directory strings against this value exactly.
    /// </summary>
    static string PluginDirectoryPath { get { return Path.Combine( Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ), "plugins" ); } }

    /// <summary>
    /// Returns nonzero on error, zero on success.
    /// </summary>
    /// <param name="args"></param>
    static int Main( string[] args ) {
      if( args == null ) {
          LoggingWrapper.Error("AdministrationTool called with no arguments." );
          return ExitCodes.ERROR;
      }

      // Any count other than two, zero included, is rejected, and the count is logged.
      if(args.Length != 2) {
          LoggingWrapper.Error( "AdministrationTool called with {0} arguments.", args.Length );
          return ExitCodes.ERROR;
      }

      var requested = args[0];

      var from = args[1];
      // Only checks that the path is rooted; it is not normalized here.
      if(!Path.IsPathRooted(from)) {
          LoggingWrapper.Error( "Administration tool must be called with an absolute path" );
          return ExitCodes.ERROR;
      }


      // Flags must match exactly, case included; any other first argument falls through to the
      // error below.
      if(requested == FunctionCodes.INSTALL_PLUGIN) {
          return InstallPlugin(from);
      }
      else if(requested == FunctionCodes.REMOVE_PLUGIN) {
          return RemovePlugin(from);
      }

      LoggingWrapper.Error("AdministrationTool called with no command." );
      return ExitCodes.ERROR;
    }

    static int InstallPlugin(string from)  {
      try {
        var pluginName = Path.GetFileName( from );

        // compute a non-conflicting path
        var to = Path.Combine(PluginDirectoryPath, pluginName);
        // The counter is bumped before its first use, so candidates start at 2 and are appended
        // after the extension: "Foo.dll" becomes "Foo.dll2", then "Foo.dll3".
        if(File.Exists(to)) {
          int suffix = 1;
          var baseTo = to;
          while(File.Exists(to)) {
            suffix += 1;
            to = baseTo + suffix;
          }
        }

        if(File.Exists( from )) {
          // File.Copy does not overwrite here; a file that appears at the target between the check
          // and the copy raises IOException, which is caught below.
          File.Copy( from, to );
        } else {
          LoggingWrapper.Error("AdministrationTool install source file does not exist", from);
          return ExitCodes.ERROR;
        }
      } catch(IOException ex) {
        // Only these three exception types become exit code 1; other exception types propagate out
        // of Main.
        LoggingWrapper.Error("AdministrationTool install failed", ex);
        return ExitCodes.ERROR;
      } catch(UnauthorizedAccessException ex) {
        LoggingWrapper.Error("AdministrationTool install failed", ex);
        return ExitCodes.ERROR;
      } catch(NotSupportedException ex) {
        LoggingWrapper.Error("AdministrationTool install failed", ex);
        return ExitCodes.ERROR;
      }
      return ExitCodes.SUCCESS;
    }

    /// <summary>
    /// Returns true when the target is absent or was deleted, and false after logging a handled
    /// failure.
    /// </summary>
    static bool DeleteExistingFile(string target){
      try {
        if(File.Exists(target))
          File.Delete(target);
      } catch(IOException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return false;
      } catch(UnauthorizedAccessException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return false;
      } catch(NotSupportedException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return false;
      }
      return true;
    }

    static int RemovePlugin(string from){
      try {
        // GetFullPath resolves "." and ".." segments, but the comparison is an exact string match,
        // so a difference in case or a trailing separator fails it.
        if(Path.GetDirectoryName(Path.GetFullPath(from)) != PluginDirectoryPath) {
          LoggingWrapper.Error("AdministrationTool remove path is not the same as the plugin directory", from);
          return ExitCodes.ERROR;
        }
        // ChangeExtension replaces only the last extension, so "Foo.dll" and "Foo.dll2" both map
        // to "Foo.dll.uninstalled".
        var to = Path.ChangeExtension(from, ".dll.uninstalled");

        // A missing source file is not an error; the method returns success without changing
        // anything.
        if(File.Exists(from)) {
          // File.Move fails if the destination exists, so a leftover uninstalled copy is deleted
          // first.
          if(!DeleteExistingFile(to)) {
            return ExitCodes.ERROR;
          }
          File.Move(from, to);
        }

      } catch(IOException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return ExitCodes.ERROR;
      } catch(UnauthorizedAccessException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return ExitCodes.ERROR;
      } catch(NotSupportedException ex) {
        LoggingWrapper.Error("AdministrationTool uninstall failed", ex);
        return ExitCodes.ERROR;
      }
      return ExitCodes.SUCCESS;

    }
  }
}
