/*
 * Discovers data template plugins by loading each .dll in a plugins directory, creating each
 * concrete subclass of DataTemplatePluginBase through its public parameterless constructor, and
 * keeping those whose required minimum version this assembly's version meets. A single
 * process-wide instance is created through Initialize and read through Current. Creating a new
 * instance detaches the old one's AssemblyResolve handler and attaches its own, which resolves
 * later assembly requests from the same directory. Types and constructors that fail, and
 * assemblies whose types only partly load, are logged and recorded in FailedPlugins, while files
 * that fail to load are only logged. Install and removal each run their check first, hand the file
 * change to AdministrativeActions, and then rescan the directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Teltera.SG.ProtocolReporter3.Data.Common.Administration;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System.Collections.ObjectModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// PluginManager - Manages the loading and enumeration of plugins from a given directory.
    /// </summary>
    public class PluginManager
    {
        // An assembly in the plugins folder that cannot be loaded for some reason
        public struct LoadFailure
        {
            /// <summary>
            /// Name holds the assembly location for load and construction errors but the plugin
            /// type's full name for version rejections; the factories below fill either Message or
            /// MinimumVersion and leave the other null.
            /// </summary>
            public string Name { get; set; }
            public string Message { get; set; }
            public Version MinimumVersion { get; set; }

            /// <summary>
            /// Only the exception's message is kept, not the exception or its stack trace.
            /// </summary>
            public static LoadFailure Error(string name, Exception ex)
            {
                return new LoadFailure
                {
                    Name = name, 
                    Message  = ex.Message ,
                    MinimumVersion = null
                };
            }

            public static LoadFailure Invalid(string name, string message)
            {
                return new LoadFailure
                {
                    Name = name,
                    Message = message,
                    MinimumVersion = null
                };
            }

            /// <summary>
            /// Message is left null here, so the required version is the only detail this failure
            /// carries.
            /// </summary>
            public static LoadFailure Unsupported(string name, Version minVersion)
            {
                return new LoadFailure
                {
                    Name = name,
                    Message = null,
                    MinimumVersion = minVersion
                };
            }
        }

        /// <summary>
        /// Shared by the whole process: Initialize replaces it, and Current and IsInitialized read
        /// it.
        /// </summary>
        private static PluginManager _current = null;
        private string _pluginPath;
        /// <summary>
        /// Stays null until a code matching a loaded plugin ID is set.
        /// </summary>
        private string _defaultTemplateCode;

        public const string DLL_EXTENSION = ".dll";
        public const string PLUGINS_DIRECTORY = "plugins";

        /// <summary>
        /// Cached base type used to filter plugin candidates while scanning assemblies.
        /// </summary>
        private static readonly Type TemplateBaseType = typeof(DataTemplatePluginBase);
        private ObservableCollection<DataTemplatePluginBase> _plugins;
        /// <summary>
        /// Cache behind PR3Version, filled on first use.
        /// </summary>
        private Version _pr3Version;

        /// <summary>
        /// Places the PluginManager's eyes upon the plugins directory of the given application path in the search for Plugins.
        /// Any previously initialized instance is replaced.
        /// </summary>
        /// <param name="appPath">The application directory holding the plugins directory.</param>
        /// <param name="settingsManager">The settings providing the default template code.</param>
        public static void Initialize(string appPath, SettingsManager settingsManager)
        {
            // Detaching first stops the replaced instance from still answering AssemblyResolve
            // requests from its old directory alongside the new handler.
            if (_current != null)
            {
                _current.DetachAssemblyResolve();
            }

            // The constructor scans the directory synchronously, so this throws if the plugins
            // directory cannot be listed; in that case _current keeps the previous instance, whose
            // handler has already been detached.
            _current = new PluginManager(appPath, settingsManager);
        }

        /// <summary>
        /// Places the PluginManager's eyes upon the specified directory in the search for Plugins.
        /// Any previously initialized instance is replaced.
        /// </summary>
        /// <param name="directory">The directory to load plugins from.</param>
        /// <param name="defaultTemplateCode">The code of the template to use by default.</param>
        public static void Initialize(string directory, string defaultTemplateCode)
        {
            if (_current != null)
            {
                _current.DetachAssemblyResolve();
            }

            // Unlike the other overload, the directory is used as given, with no plugins folder
            // name appended.
            _current = new PluginManager(directory, defaultTemplateCode);
        }

        /// <summary>
        /// Gets a value indicating whether the PluginManager has been initialized.
        /// </summary>
        public static bool IsInitialized
        {
            get { return PluginManager._current != null; }
        }

        /// <summary>
        /// Gets the PluginManager this process is currently using.
        /// </summary>
        public static PluginManager Current
        {
            get
            {
                // Reading Current before either Initialize overload has run throws instead of
                // returning null.
                if (PluginManager._current == null)
                {
                    throw new InvalidOperationException("Call PluginManager.Initialize before calling Current.");
                }

                return PluginManager._current;
            }
        }

        public void AttachAssemblyResolve()
        {            
            // Each call adds another subscription and each DetachAssemblyResolve removes one; the
            // constructors attach exactly once.
            AppDomain.CurrentDomain.AssemblyResolve += this.AssemblyResolveFromPluginsDirectory;            
        }

        public void DetachAssemblyResolve()
        {
            AppDomain.CurrentDomain.AssemblyResolve -= this.AssemblyResolveFromPluginsDirectory;
        }

        private Assembly AssemblyResolveFromPluginsDirectory(object sender, ResolveEventArgs e)
        {
            // Look for e.Name.dll in the plugins directory
            var path = Path.Combine(this._pluginPath, string.Format("{0}{1}", new AssemblyName(e.Name).Name, DLL_EXTENSION));
            if (!File.Exists(path))
            {                
                // Returning null lets the runtime try other handlers or report the assembly as not
                // found.
                return null;
            }

            // LoadAssembly returns null on the load errors it catches, which also leaves the
            // request unresolved.
            return LoadAssembly(path);
        }

        /// <summary>
        /// Order matters: plugins must be loaded before the default code can be matched against
        /// their IDs, and the resolve handler is attached last.
        /// </summary>
        private PluginManager(string appPath, SettingsManager settingsManager)
        {
            FailedPlugins = new List<LoadFailure>();
            // For example, an appPath of "C:\App" gives a plugin path of "C:\App\plugins".
            this._pluginPath = Path.Combine(appPath, PLUGINS_DIRECTORY);
            this._plugins = new ObservableCollection<DataTemplatePluginBase>();
            this.LoadPlugins();
            // A default from settings that matches no loaded plugin is ignored rather than thrown,
            // which leaves DefaultTemplateCode null.
            this.TrySetDefaultTemplateCode(settingsManager.DataTemplateSettings.Default);
            this.AttachAssemblyResolve();
        }

        private PluginManager(string pluginPath, string defaultTemplateCode)
        {
            FailedPlugins = new List<LoadFailure>();
            // The given path is the plugin directory itself.
            this._pluginPath = pluginPath;
            this._plugins = new ObservableCollection<DataTemplatePluginBase>();
            this.LoadPlugins();
            this.TrySetDefaultTemplateCode(defaultTemplateCode);
            this.AttachAssemblyResolve();
        }

        private void TrySetDefaultTemplateCode(string templateCode)
        {
            // This needs an exact, case-sensitive match on the ID, and unlike the setter a miss is
            // silently ignored.
            if (this._plugins.Any(p => p.Info.ID == templateCode))
            {
                this.DefaultTemplateCode = templateCode;
            }
        }

        /// <summary>
        /// Gets or sets the template type that will be used by default for new files.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">thrown if there is no plugin with the given code.</exception>
        public string DefaultTemplateCode
        {
            get
            {
                return this._defaultTemplateCode;
            }
            set
            {
                // Null clears the default. Any other value must equal a loaded plugin ID exactly,
                // so "abc" is rejected when only "ABC" is loaded, even though GetPlugin would find
                // it.
                if (value == null || this._plugins.Any(p => p.Info.ID.Equals(value)))
                {
                    this._defaultTemplateCode = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Format("No template with the code {0} was loaded.", value));
                }
            }
        }
        /// <summary>
        /// Gets an enumerable of all the times of report templates provided by all of the plugins found
        /// since the last invocation of LoadPlugins.
        /// </summary>
        public IQueryable<DataTemplatePluginBase> Plugins
        {  
            get
            {                
                // Recomputed on each read over the in-memory collection. The plugin whose ID
                // exactly matches the default is ordered by the key "___" instead of its display
                // name, and the others by DisplayName with the default string comparer, so the
                // default's position depends on how "___" compares with the other names.
                return this._plugins.OrderBy(p => p.Info.ID.Equals(this.DefaultTemplateCode) ? "___" : p.Info.DisplayName).AsQueryable();
            }
        }

        /// <summary>
        /// Gets the DataTemplatePlugin with a code of DefaultTemplateCode if the
        /// default is valid.  Otherwise the first plugin discovered will be returned.
        /// </summary>
        public DataTemplatePluginBase DefaultPlugin
        {
            get
            {
                // Falls back to the first plugin in Plugins order when no default is set or the
                // default ID is no longer loaded; with no plugins loaded the result is null.
                return string.IsNullOrEmpty(this.DefaultTemplateCode)
                    || !this._plugins.Any(p => p.Info.ID.Equals(this.DefaultTemplateCode))
                        ? this.Plugins.FirstOrDefault()
                        : this._plugins.Where(p => p.Info.ID.Equals(this.DefaultTemplateCode)).FirstOrDefault();
            }
        }

        public bool IsPluginAvailable(string code)
        {
            // Codes are compared ignoring case, so "abc" finds a plugin whose ID is "ABC".
            return this._plugins.Any(t => string.Equals(code, t.Info.ID, StringComparison.OrdinalIgnoreCase));
        }

        public DataTemplatePluginBase GetPlugin(string code)
        {
            // Returns null when nothing matches; when several loaded plugins share an ID differing
            // only in case, the first in load order wins.
            return this._plugins.Where(t => string.Equals(code, t.Info.ID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
        }

        public bool IsDefaultPlugin(string code)
        {
            // The lookup ignores case, but the overload below compares the found plugin's own ID
            // exactly with the default.
            return this.IsDefaultPlugin(this.GetPlugin(code));
        }

        public bool IsDefaultPlugin(DataTemplatePluginBase plugin)
        {
            // A null plugin, such as an unknown code from the overload above, gives false.
            return plugin != null && plugin.Info.ID.Equals(this.DefaultTemplateCode);
        }

        /// <summary>
        /// Cleared at each scan; GetLoadableTypes also appends to it when CanInstallPlugin inspects
        /// a candidate file.
        /// </summary>
        public List<LoadFailure> FailedPlugins { get; set; }

        private Version PR3Version {
            get {
                if (this._pr3Version == null)
                {
                    try 
	                {	        
		                this._pr3Version = typeof(PluginManager).Assembly.GetName().Version;
	                }
	                catch 
	                {
		                this._pr3Version = new Version(0, 0, 0, 0);
	                }
                }
                return this._pr3Version;
            }
        }

        private bool IsPluginValid(DataTemplatePluginBase plugin)
        {
            var isMinVersionSpecifed = plugin.MinimumPR3Version != null;
            return !isMinVersionSpecifed
                || this.PR3Version >= plugin.MinimumPR3Version;
        }

        /// <summary>
        /// Gets an enumeration of all the assemblies in the plugin directory.
        /// </summary>
        private IEnumerable<Assembly> GetAssembliesInPluginDirectory()
        {
            LoggingWrapper.Info("Loading assemblies");
            string[] files = null;
            try
            {
                // DirectoryNotFoundException derives from IOException, so a missing plugins
                // directory is logged and rethrown to the caller.
                files = Directory.GetFiles(this._pluginPath);
            }
            catch (IOException ex)
            {
                LoggingWrapper.Error("Could not open path to get plugins", ex);
                throw;
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Error("Could not open path to get plugins", ex);
                throw;
            }
            catch (UnauthorizedAccessException ex)
            {
                LoggingWrapper.Error("Could not open path to get plugins", ex);
                throw;               
            }
            

            // The query is lazy, so LoadAssembly runs for each file only when the caller
            // enumerates the result. Extensions match ignoring case, so "A.DLL" is included. Files
            // that fail to load become null and are dropped, logged by LoadAssembly but with no
            // FailedPlugins entry.
            return from file in files
                   where string.Equals(Path.GetExtension(file), DLL_EXTENSION, StringComparison.OrdinalIgnoreCase)
                   select LoadAssembly(file) into a
                   where a != null
                   select a;
        }

        private Assembly LoadAssembly(string filename)
        {
            try
            {
                LoggingWrapper.Info("Loading assembly {0}", filename);
                // Assembly.LoadFrom loads into the current AppDomain, where the assembly stays
                // loaded for the life of the process.
                var assembly = Assembly.LoadFrom(filename);
                LoggingWrapper.Info("Loaded {0} version {1}", Path.GetFileName(filename), assembly.GetName().Version);
                return assembly;
            }
            catch (ArgumentException ex)
            {
                LoggingWrapper.Error(string.Format("Loading assembly {0} failed", filename), ex);
                return null;
            }
            catch (IOException ex)
            {
                // This also covers FileNotFoundException and FileLoadException, which derive from
                // IOException.
                LoggingWrapper.Error(string.Format("Loading assembly {0} failed", filename), ex);
                return null;
            }
            catch (BadImageFormatException ex)
            {
                LoggingWrapper.Error(string.Format("Loading assembly {0} failed", filename), ex);
                return null;
            }
            catch (System.Security.SecurityException ex)
            {
                LoggingWrapper.Error(string.Format("Loading assembly {0} failed", filename), ex);
                return null;
            }
        }

        /// <summary>
        /// Gets a list of the loadable types from the assembly given.
        /// </summary>
        /// <param name="assembly">The assembly to pull loadable types from.</param>
        /// <returns>A list of the loadable types from the given assembly.</returns>
        private Type[] GetLoadableTypes(Assembly assembly)
        {
            if (assembly == null)
            {
                // A null assembly yields no types rather than an exception.
                return new Type[0];
            }

            try
            {
                return assembly.GetTypes();
            }
            catch (BadImageFormatException)
            {
                // This case yields no types and, unlike the next one, records no failure.
                return new Type[0];
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When only some types fail to load, the assembly is still recorded as a failure,
                // yet the types that did load (the non-null entries of ex.Types) are returned and
                // can still become plugins.
                LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                return ex.Types.Where((t) => t != null).ToArray();
            }
        }

        private void LoadPlugins()
        {   
            // Both lists are emptied first, so each scan reflects only the current directory
            // contents; because _plugins is observable, listeners see a reset followed by one add
            // per plugin.
            this._plugins.Clear();
            FailedPlugins.Clear();
            LoggingWrapper.Info("Loading plugins");

            foreach (var assembly in this.GetAssembliesInPluginDirectory())
            {
                // Keeps subclasses of DataTemplatePluginBase and excludes the base type itself;
                // abstract subclasses still pass this filter.
                var types = this.GetLoadableTypes(assembly)
                    .Where((t) => TemplateBaseType.IsAssignableFrom(t) && TemplateBaseType != t);

                foreach (var t in types)
                {
                    try
                    {
                        // Only a public parameterless instance constructor qualifies; a type with
                        // only constructors that take arguments is recorded as Invalid against its
                        // assembly.
                        var ctor = t.GetConstructor(Type.EmptyTypes);
                        if (ctor != null)
                        {
                            // Exceptions thrown inside the plugin's constructor arrive wrapped in
                            // TargetInvocationException and are recorded below; invoking an
                            // abstract type's constructor throws MemberAccessException, which is
                            // recorded the same way.
                            var plugin = (DataTemplatePluginBase)ctor.Invoke(new object[0]);
                            if (this.IsPluginValid(plugin))
                            {
                                // IDs are not checked for duplicates during the scan, so every
                                // valid instance is added.
                                this._plugins.Add(plugin);
                            }
                            else
                            {
                                // A version rejection names the type rather than the assembly
                                // file.
                                FailedPlugins.Add(LoadFailure.Unsupported(t.FullName, plugin.MinimumPR3Version));
                            }
                        }
                        else
                        {
                            FailedPlugins.Add(LoadFailure.Invalid(assembly.Location, "DataTemplatePlugin class should have a parameterless constructor."));
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        // Each catch logs, records the assembly location with the exception
                        // message, and continues with the next type.
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                    catch (MemberAccessException ex)
                    {
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                    catch (TargetInvocationException ex)
                    {
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                    catch (TargetParameterCountException ex)
                    {
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                    catch (NotSupportedException ex)
                    {
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        LoggingWrapper.Error(string.Format("Failed loading plugin from assembly {0}", assembly.FullName), ex);
                        FailedPlugins.Add(LoadFailure.Error(assembly.Location, ex));
                    }
                }
            }
        }

        /// <summary>
        /// Validates whether a dll is a valid template and can be added to the current installation.
        /// </summary>
        /// <param name="assemblyFile"></param>
        /// <returns></returns>
        public bool CanInstallPlugin(FileInfo assemblyFile)
        {
            string message;
            // The explanation is discarded; only the outcome of the overload below is returned.
            return this.CanInstallPlugin(assemblyFile, out message);
        }
        
        /// <summary>
        /// Validates whether a dll is a valid template and can be added to the current installation.
        /// </summary>
        /// <param name="assemblyFile"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool CanInstallPlugin(FileInfo assemblyFile, out string message)
        {
            // An empty message means success: each failed check below writes one, and the final
            // comparison decides the result.
            message = string.Empty;

            // The check loads the candidate file into the running process, and it stays loaded
            // whatever the outcome.
            var assembly = this.LoadAssembly(assemblyFile.FullName);
            if (assembly == null)
            {
                message = string.Format("Could not load template {0}", assemblyFile.FullName);                
                return false;
            }

            // This filter differs from the scan's: it excludes interfaces but keeps abstract
            // types, so an assembly with an abstract plugin base plus one concrete plugin counts
            // two types and fails the single-type rule. Partial type-load failures here also add
            // to FailedPlugins.
            var types = this.GetLoadableTypes(assembly)
                .Where((t) => typeof(DataTemplatePluginBase).IsAssignableFrom(t) && !t.IsInterface)
                .ToArray();

            if (!types.Any())
            {
                message = "Template does not implement the DataTemplatePluginBase abstract class.";
            }
            else if (types.Count() > 1)
            {
                message = "Each template must only implement a single Data Template.";
            }
            else
            {
                // The loop body runs exactly once, because the branches above reject zero or
                // several types.
                foreach (var t in types)
                {
                    DataTemplatePluginBase plugin = null;
                    try
                    {
                        var ctor = t.GetConstructor(Type.EmptyTypes);
                        if (ctor != null)
                        {
                            // Failures from the constructor are caught below in the same way as
                            // during a scan.
                            plugin = (DataTemplatePluginBase)ctor.Invoke(new object[0]);
                        }
                        else
                        {
                            message = "DataTemplatePlugin class should have a parameterless constructor.";
                        }
                    }
                    catch (ArgumentException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }                    
                    catch (MemberAccessException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }
                    catch (TargetInvocationException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }
                    catch (TargetParameterCountException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }
                    catch (NotSupportedException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }
                    catch (System.Security.SecurityException ex)
                    {
                        LoggingWrapper.Error("Could not create a new instance of the data template.", ex);
                        message = "Could not create a new instance of the data template.";
                    }

                    // These checks run only when construction succeeded. An ID already loaded,
                    // compared ignoring case, takes precedence over a version shortfall, so a
                    // candidate "abc" is refused when "ABC" is loaded.
                    if (plugin != null && this._plugins.Any(p => string.Equals(p.Info.ID, plugin.Info.ID, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        message = string.Format("Template {0} is already installed.", plugin.Info.ID);
                    }
                    else if (plugin != null && !this.IsPluginValid(plugin))
                    {
                        message = string.Format("Template {0} requires version {1} or later.", plugin.Info.ID, plugin.MinimumPR3Version);
                    }
                }

            }

            return message == string.Empty;
        }

        /// <summary>
        /// Takes a path to an plugin dll, copies it to then attempts to install it.  Throws an exception if there were any problems.
        /// </summary>
        /// <param name="assemblyFile"></param>
        public void InstallNewPlugin(FileInfo assemblyFile)
        {
            string message;
            // Validation happens before any file change, and its explanation becomes the exception
            // message.
            if (!this.CanInstallPlugin(assemblyFile, out message))
            {                
                throw new Exception(message);          
            }

            // The directory is rescanned only when the administrative install reports success; the
            // rescan rebuilds both _plugins and FailedPlugins.
            if (AdministrativeActions.InstallNewPluginFile(assemblyFile.FullName))
            {
                this.LoadPlugins();
            }
            else
            {
                throw new Exception("Could not install plugin. Installing plugins requires administrative privileges.");
            }
        }

        /// <summary>
        /// Determines whether an existing plugin can be removed complete with an explanation as to why.
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool CanRemoveInstalledPlugin(string code)
        {
            string message;
            // The explanation is discarded; only the outcome of the overload below is returned.
            return this.CanRemoveInstalledPlugin(code, out message);
        }

        /// <summary>
        /// Determines whether an existing plugin can be removed complete with an explanation as to why.
        /// </summary>
        /// <param name="code"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool CanRemoveInstalledPlugin(string code, out string message)
        {
            // Conditions are checked in order and only the first that applies is reported; += on
            // the empty message acts as plain assignment.
            message = string.Empty;
            var plugin = this.GetPlugin(code);
            if (plugin == null)
            {
                message += string.Format("Cannot remove plugin {0} which does not exist.", code);
            }
            else if (this.IsDefaultPlugin(plugin))
            {
                // The default plugin cannot be removed; DefaultTemplateCode must first be changed
                // or set to null.
                message += string.Format("Cannot remove default plugin {0}.", code);
            }
            else if (this._plugins.Count <= 1)
            {
                // With exactly one plugin loaded, removal is refused, so at least one plugin is
                // left.
                message += string.Format("Cannot remove only installed plugin {0}.", code);
            }

            return message == string.Empty;
        }

        /// <summary>
        /// Uninstalls a plugin from the installation.
        /// </summary>
        /// <param name="code"></param>
        public void RemoveInstalledPlugin(string code)
        {
            // Fetched before the check, which throws when it is null, so the path lookup below
            // always has a plugin.
            var plugin = this.GetPlugin(code);

            string message;
            if (!this.CanRemoveInstalledPlugin(code, out message))
            {
                throw new Exception(message);
            }

            if (AdministrativeActions.RemoveInstalledPlugin(new Uri(Assembly.GetAssembly(plugin.GetType()).GetName().EscapedCodeBase).LocalPath))
            {
                this.LoadPlugins();
            }
            else
            {
                throw new Exception("Could not remove plugin. Removing plugins requires administrative privileges.");
            }
        }
    }
}
