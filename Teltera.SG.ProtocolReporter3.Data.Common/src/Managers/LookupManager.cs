using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Managers
{
    /// <summary>
    /// Singleton to manage the lookup lists
    /// </summary>
    public class LookupManager
    {
        #region Constants

        /// <summary>
        /// Extension for lookup files
        /// </summary>
        public const string LOOKUP_EXTENSION = ".pr3l";

        /// <summary>
        /// The name of the internal lookup file
        /// </summary>
        public const string INTERNAL_LOOKUP_FILENAME = @"PR3-Internal-Lookup.internal";

        /// <summary>
        /// The name of the external lookup file created from templates for agency (english)
        /// </summary>
        public const string AGENCY_FROM_TEMPLATES_LOOKUP_FILENAME = @"PR3-Templates-Agency-Lookup";

        /// <summary>
        /// The name of the external lookup file created from templates for agency (russian)
        /// </summary>
        public const string RUSSIAN_AGENCY_FROM_TEMPLATES_LOOKUP_FILENAME = @"PR3-Templates-Russian-Agency-Lookup";
        #endregion

        #region Singleton Pattern

        private static LookupManager _current;

        public static void Initialize()
        {
            _current = new LookupManager();
        }

        public static bool IsInitialized { get { return _current != null; } }

        public static LookupManager Current
        {
            get
            {
                if (_current == null)
                {
                    throw new InvalidOperationException("Call LookupManager.Initialize before calling Current.");
                }
                return _current;
            }
        }

        #endregion Singleton Pattern

        private LookupStructureCollection _structure;
        private LookupTableCollection _internalData;
        private List<LookupTableCollection> _lookupFileData;
        private Dictionary<string, LookupTableCollection> _consolidatedDataByTemplate;
        private LookupTableCollection _consolidatedData;

        public LookupStructureCollection Structure { get { return _structure; } }
        public LookupTableCollection InternalData { get { return _internalData; } }
        public List<LookupTableCollection> LookupFileData { get { return _lookupFileData; } }
        public Dictionary<string, LookupTableCollection> DataByTemplate { get { return _consolidatedDataByTemplate; } }
        public LookupTableCollection Data { get { return _consolidatedData; } }

        #region Methods

        /// <summary>
        /// Resets the internal data
        /// </summary>
        public void Reset()
        {
            var itemsToReset = InternalData.ToList();
            foreach (var lt in itemsToReset)
            {
                lt.Data.Clear();
            }
            Rebuild();
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public LookupManager()
        {
            _consolidatedData = new LookupTableCollection();
            _consolidatedDataByTemplate = new Dictionary<string, LookupTableCollection>();
            _lookupFileData = new List<LookupTableCollection>();

            _internalData = new LookupTableCollection();
            _structure = new LookupStructureCollection();
        }

        /// <summary>
        /// Load a lookup file and merges it with the lookup manager
        /// </summary>
        /// <param name="file">file to load</param>
        public void LoadLookupFile(LookupFile file, int priority)
        {
            LoggingWrapper.Debug("Merging lookup file '{0}' into lookup manager for {1}", file.Filename,
                file.Header != null && file.Header.AssociatedTemplateID != null
                    ? string.Format("template {0}", file.Header.AssociatedTemplateID)
                    : "all templates");

            LookupTableCollection fileData = new LookupTableCollection(this._structure, file, priority);

            // see if the file is already loaded, and if so, replace it
            if (!string.IsNullOrEmpty(fileData.Filename)
                && this._lookupFileData.Any(x => x.Filename == file.Filename))
            {
                this._lookupFileData.Remove(this._lookupFileData.Where(x => x.Filename == file.Filename).FirstOrDefault());
            }

            this._lookupFileData.Add(fileData);

            this.Rebuild();
        }

        public void LoadInternalData(LookupFile file)
        {
            this.InternalData.LoadData(file);
            this.Rebuild();
        }

        /// <summary>
        /// Re-creates all the lookup data (default and by protocol)
        /// </summary>
        public void Rebuild()
        {
            LoggingWrapper.Debug("Rebuilding all lookup data");

            _consolidatedDataByTemplate.Clear();
            foreach (string templateId in this._lookupFileData.Where(x => !string.IsNullOrWhiteSpace(x.TemplateID)).Select(x => x.TemplateID).Distinct())
            {
                LoggingWrapper.Debug("Rebuilding {0} lookup data", templateId);

                // fetch the given protocol data and merge the lots

                LookupTableCollection protocolData = new LookupTableCollection(this._structure);
                foreach (LookupTableCollection fileToMerge in this._lookupFileData.Where(x => x.TemplateID == templateId || string.IsNullOrWhiteSpace(x.TemplateID)).OrderByDescending(x => x.Priority))
                {
                    LoggingWrapper.Debug("Merging file '{0}'", fileToMerge.Filename);
                    protocolData.Merge(fileToMerge);
                }

                // post-merge the internal data
                protocolData.Merge(this._internalData);

                _consolidatedDataByTemplate.Add(templateId, protocolData);
            }

            LoggingWrapper.Debug("Rebuilding general lookup data");

            // merge all the lookups together regardless of templates
            _consolidatedData.Clear();
            if (this._structure != null)
            {
                foreach (var struc in this._structure)
                {
                    _consolidatedData.Add(new LookupTable(struc));
                }
            }
            foreach (LookupTableCollection fileToMerge in this._lookupFileData.Where(x => string.IsNullOrWhiteSpace(x.TemplateID)).OrderByDescending(x => x.Priority))
            {
                LoggingWrapper.Debug("Merging file '{0}'", fileToMerge.Filename);
                this._consolidatedData.Merge(fileToMerge);
            }

            this._consolidatedData.Merge(this._internalData);
        }

        /// <summary>
        /// Merges new columns into a lookup table
        /// </summary>
        /// <param name="id">id of the data table</param>
        /// <param name="columns">columns to ensure exists</param>
        /// <param name="flags">flags to ensure exists</param>
        public void RegisterLookupTable(string id, string displayName, string primaryKey
            , LookupTableType lookupType
            , string[] columns, string[] flags = null
            , Dictionary<string, object> defaultValues = null)
        {
            LookupStructure structure;
            LookupStructure requested = new LookupStructure(id, displayName, primaryKey, lookupType, columns, flags, defaultValues);

            // Checked before anything is merged, so a refused registration leaves the registered structure as it was.
            if (requested.AreReservedNamesUsed())
            {
                throw new ArgumentException(string.Format("You cannot register a lookup table with columns or flags named '{0}' or '{1}'", "__SOURCE__", "__PREVIOUS_SOURCE__"));
            }

            if (_structure.Contains(id))
            {
                LoggingWrapper.Info("Altering Lookup Structure {0} to columns [{1}], flags [{2}]"
                    , id
                    , columns != null ? string.Join(", ", columns) : ""
                    , flags != null ? string.Join(", ", flags) : "");

                // if the lookup is already registered, add columns and flags to it
                structure = _structure[id];

                // ensure the lookup type is going to be set to editable if the code requires that
                if (structure.LookupType == LookupTableType.NonEditable && lookupType == LookupTableType.Editable)
                {
                    structure.LookupType = LookupTableType.Editable;
                }
                // ensure the columns are there
                // NOTE: this merging could lead to data integrity issues if two different elements use the same column name
                if (columns != null)
                {
                    foreach (string col in columns)
                    {
                        if (!structure.Columns.Contains(col))
                        {
                            structure.Columns.Add(col);
                        }
                    }
                }
                // ensure the flags are there
                if (flags != null)
                {
                    foreach (string flag in flags)
                    {
                        if (!structure.Flags.Contains(flag))
                        {
                            structure.Flags.Add(flag);
                        }
                    }
                }
                // merge default values
                if (defaultValues != null)
                {
                    DictionaryEx.Merge(structure.DefaultValues, defaultValues);
                }
            }
            else
            {
                LoggingWrapper.Info("Creating Lookup Structure {0} with columns [{1}], flags [{2}], primary key {3}"
                    , id
                    , columns != null ? string.Join(", ", columns) : ""
                    , flags != null ? string.Join(", ", flags) : ""
                    , primaryKey);

                // otherwise, make sure we have a lookup structure object in the collection
                structure = requested;
            }

            if (!_structure.Contains(id))
            {
                _structure.Add(structure);
            }
            // now thread through the other objects and ensure they have the same structure
            // -- internal
            if (structure.LookupType == LookupTableType.Editable)
            {
                _internalData.ApplyStructure(structure);
            }
            // -- each loaded file
            foreach (LookupTableCollection lookupManagerLoadedFile in _lookupFileData)
            {
                lookupManagerLoadedFile.ApplyStructure(structure);
            }
        }

        /// <summary>
        /// Merges new columns into a lookup table
        /// </summary>
        /// <param name="lookupStructureDto">structure of the data table, with the columns and flags to ensure exist</param>
        public void RegisterLookupTable(LookupStructure lookupStructureDto)
        {
            LookupStructure structure;

            // Checked before anything is merged, so a refused registration leaves the registered structure as it was.
            if (lookupStructureDto.AreReservedNamesUsed())
            {
                throw new ArgumentException(string.Format("You cannot register a lookup table with columns or flags named '{0}' or '{1}'", "__SOURCE__", "__PREVIOUS_SOURCE__"));
            }

            if (_structure.Contains(lookupStructureDto.ID))
            {
                LoggingWrapper.Info("Altering Lookup Structure {0} to columns [{1}], flags [{2}]"
                    , lookupStructureDto.ID
                    , lookupStructureDto.Columns != null ? string.Join(", ", lookupStructureDto.Columns) : ""
                    , lookupStructureDto.Flags != null ? string.Join(", ", lookupStructureDto.Flags) : "");

                // if the lookup is already registered, add columns and flags to it
                structure = _structure[lookupStructureDto.ID];

                // ensure the lookup type is going to be set to editable if the code requires that
                if (structure.LookupType == LookupTableType.NonEditable && lookupStructureDto.LookupType == LookupTableType.Editable)
                {
                    structure.LookupType = LookupTableType.Editable;
                }
                // ensure the columns are there
                // NOTE: this merging could lead to data integrity issues if two different elements use the same column name
                if (lookupStructureDto.Columns != null)
                {
                    foreach (string col in lookupStructureDto.Columns)
                    {
                        if (!structure.Columns.Contains(col))
                        {
                            structure.Columns.Add(col);
                        }
                    }
                }
                // ensure the flags are there
                if (lookupStructureDto.Flags != null)
                {
                    foreach (string flag in lookupStructureDto.Flags)
                    {
                        if (!structure.Flags.Contains(flag))
                        {
                            structure.Flags.Add(flag);
                        }
                    }
                }
                // merge default values
                if (lookupStructureDto.DefaultValues != null)
                {
                    DictionaryEx.Merge(structure.DefaultValues, lookupStructureDto.DefaultValues);
                }
            }
            else
            {
                // otherwise, make sure we have a lookup structure object in the collection
                structure = lookupStructureDto;
            }

            if (!_structure.Contains(lookupStructureDto.ID))
            {
                _structure.Add(structure);
            }
            // now thread through the other objects and ensure they have the same structure
            // -- internal
            if (structure.LookupType == LookupTableType.Editable)
            {
                _internalData.ApplyStructure(structure);
            }
            // -- each loaded file
            foreach (LookupTableCollection lookupManagerLoadedFile in _lookupFileData)
            {
                lookupManagerLoadedFile.ApplyStructure(structure);
            }
        }

        /// <summary>
        /// Removes a lookup file from the installed directory
        /// </summary>
        /// <param name="filename">the filename to remove</param>
        public void UninstallLookupFile(string filename)
        {
            string fullPath = Path.Combine(LookupLoader.Current.LookupDataPath, filename);
            if (File.Exists(fullPath))
            {
                string newFilePath = Path.ChangeExtension(fullPath, "pr3l.uninstalled");
                int indx = 0;
                while (File.Exists(newFilePath))
                {
                    newFilePath = Path.ChangeExtension(fullPath, string.Format("pr3l.uninstalled{0}", ++indx));
                }
                try
                {
                    File.Move(fullPath, newFilePath);
                }
                catch (UnauthorizedAccessException ux)
                {
                    LoggingWrapper.Error(string.Format("Could not uninstall lookup file {0}.", filename), ux);
                }
                catch (ArgumentException ax)
                {
                    LoggingWrapper.Error(string.Format("Could not uninstall lookup file {0}.", filename), ax);
                }
                catch (IOException iox)
                {
                    LoggingWrapper.Error(string.Format("Could not uninstall lookup file {0}.", filename), iox);
                }
                catch (NotSupportedException nsx)
                {
                    LoggingWrapper.Error(string.Format("Could not uninstall lookup file {0}.", filename), nsx);
                }
            }
        }

        /// <summary>
        /// Installs a new lookup file (from memory) on the PR3 central location to be used by all users
        /// </summary>
        /// <param name="filename">fullname of file to install in memory</param>
        /// <param name="targetFilename">optional filename to target in the lookup folder</param>
        public string InstallNewLookupFile(string filename, string targetFilename = null)
        {
            string targetFilenameFullPath = Path.Combine(LookupLoader.Current.LookupDataPath,
                    Path.GetFileName(targetFilename != null ? targetFilename : filename));

            // ensure extension
            if (Path.GetExtension(targetFilenameFullPath) != LookupManager.LOOKUP_EXTENSION)
            {
                targetFilenameFullPath = Path.ChangeExtension(targetFilenameFullPath, LookupManager.LOOKUP_EXTENSION);
            }
            try
            {
                File.Copy(filename, targetFilenameFullPath, true);
            }
            catch (UnauthorizedAccessException ux)
            {
                LoggingWrapper.Error(string.Format("Could not install lookup file {0}.", filename), ux);
            }
            catch (ArgumentException ax)
            {
                LoggingWrapper.Error(string.Format("Could not install lookup file {0}.", filename), ax);
            }
            catch (IOException iox)
            {
                LoggingWrapper.Error(string.Format("Could not install lookup file {0}.", filename), iox);
            }
            catch (NotSupportedException nsx)
            {
                LoggingWrapper.Error(string.Format("Could not install lookup file {0}.", filename), nsx);
            }

            return targetFilenameFullPath;
        }

        /// <summary>
        /// Saves the internal per-computer lookup data
        /// </summary>
        public void SaveInternalLookupFile()
        {
            string errorMessage;

            var internalData = this.InternalData.ToLookupFile(null, string.Empty, null);
            SaveLookupFile(Path.Combine(LookupLoader.Current.LookupDataPath, INTERNAL_LOOKUP_FILENAME), internalData, out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                LoggingWrapper.Error("Could not save internal lookup file.", new IOException(errorMessage));
            }
        }

        /// <summary>
        /// Saves a lookup file to disk
        /// </summary>
        /// <param name="fullPath">path to save the file to</param>
        /// <param name="file">file data to save</param>
        /// <param name="errorMessage">error message, if any</param>
        public void SaveLookupFile(string fullPath, LookupFile file, out string errorMessage)
        {
            errorMessage = "";

            var serializer = new JsonLookupSerializer();
            string json = serializer.Serialize(file, true);
            try
            {
                File.WriteAllText(fullPath, json, Encoding.UTF8);
            }
            catch (Exception ex)
            {
                errorMessage = ex.Message;
            }
        }

        /// <summary>
        /// Construct a new lookup file with the currently available structure, if any, and all the default lists from
        /// all the templates available
        /// </summary>
        /// <returns>A lookupFile object</returns>
        public LookupFile GetAgencyLookupFileCreatedFromTemplates()
        {
            LookupFile lookupFile = new LookupFile()
            {
                Filename = Path.Combine(LookupLoader.Current.LookupDataPath, AGENCY_FROM_TEMPLATES_LOOKUP_FILENAME + LOOKUP_EXTENSION),
                Header = new LookupFileHeader()
                {
                    AssociatedTemplateID = null ,
                    Author = string.Empty,
                    ReleaseDate = DateTime.Now,
                }
            };

            var tables = new List<LookupFileTable>();
            foreach (var p in PluginManager.Current.Plugins)
            {
                foreach (var td in p.CreateLookupFileTables())
                {
                    tables.Add(td);
                }
            }
            lookupFile.LookupLists = tables;

            return lookupFile;
        }

        /// <summary>
        /// Construct a new lookup file with the currently available structure, if any, and all the default lists from
        /// all the templates available
        /// </summary>
        /// <returns>A lookupFile object</returns>
        public LookupFile GetRussianAgencyLookupFileCreatedFromTemplates()
        {
            LookupFile lookupFile = new LookupFile()
            {
                Filename = Path.Combine(LookupLoader.Current.LookupDataPath, RUSSIAN_AGENCY_FROM_TEMPLATES_LOOKUP_FILENAME + LOOKUP_EXTENSION),
                Header = new LookupFileHeader()
                {
                    AssociatedTemplateID = null,
                    Author = string.Empty,
                    ReleaseDate = DateTime.Now,
                }
            };

            var tables = new List<LookupFileTable>();
            foreach (var p in PluginManager.Current.Plugins.Where(p => p.Info.ID != "ModelAP" && p.Info.ID != "Russia"))
            {
                foreach (var td in p.CreateLookupFileTables())
                {
                    tables.Add(td);
                }
            }
            foreach (var p in PluginManager.Current.Plugins.Where(p => p.Info.ID == "ModelAP" || p.Info.ID == "Russia"))
            {
                foreach (var td in p.CreateRussianLookupFileTables())
                {
                    tables.Add(td);
                }
            }
            lookupFile.LookupLists = tables;

            return lookupFile;
        }
        #endregion
    }
}
