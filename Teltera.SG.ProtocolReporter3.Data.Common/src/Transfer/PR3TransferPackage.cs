using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using Ionic.Zip;

using Newtonsoft.Json;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Class representing the PR3 Transport Package.
    /// </summary>
    public class PR3TransferPackage : PropertyChangeBase
    {
        #region Class Variables

        private ObservableCollection<PackageItem> _items;
        private const string AGENCY_EXPORT_EXTENSION = ".pr3a";

        // The Attachment Repository will need to be injected into the class before operation
        private DataRepository _attachRepo = null;

        // The Data Repository will need to be injected before operation as well
        private DataRepository _declarationRepo = null;

        // Reference Cache Helper.
        private ReferenceDataCache _referenceResolver = null;

        #endregion Class Variables

        #region Constants

        /// <summary>
        /// File Encoding for file entries exported to the Transport Package
        /// </summary>
        private static readonly Encoding FileEncoding = Encoding.UTF8;

        /// <summary>
        /// JSON filename for package contributor data.
        /// </summary>
        private const string CONTRIBUTOR_FILENAME = "Contributor.json";

        /// <summary>
        /// JSON filename for package file list
        /// </summary>
        private const string FILELIST_FILENAME = "Files.json";

        #endregion Constants

        #region Zip File Methods

        /// <summary>
        /// Creates an empty transport zip file
        /// </summary>
        /// <returns></returns>
        public ZipFile CreateZipFile()
        {
            LoggingWrapper.Debug("Creating transport package file {0}", TransferPackageFilename);
            try
            {
                return new ZipFile(TransferPackageFilename,
                    FileEncoding);
            }
            catch (ZipException zex)
            {
                LoggingWrapper.Error(string.Format("Could not create transport package file {0}",
                    TransferPackageFilename), zex);
                throw new TransferPackageException("Failed creating the transfer package file",
                    zex);
            }
        }

        #endregion Zip File Methods

        #region XML File Saving and Loading

        /// <summary>
        /// Serializes a class to the zip in JSON form
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="zip"></param>
        /// <param name="filename"></param>
        /// <param name="obj"></param>
        private void SerializeJsonFile<T>(ZipFile zip, string filename, T obj) where T : class
        {
            try
            {
                var ms = new MemoryStream();
                var jwriter = new JsonTextWriter(new StreamWriter(ms));
                var serializer = new JsonSerializer();
                serializer.NullValueHandling = NullValueHandling.Ignore;
                serializer.Serialize(jwriter, obj);
                jwriter.Flush();
                ms.Seek(0, SeekOrigin.Begin);
                zip.UpdateEntry(filename, ms);
            }
            catch (ZipException zex)
            {
                throw new TransferPackageException("Failed writing data to transfer pacakge", zex);
            }
            catch (JsonException jsex)
            {
                throw new TransferPackageException("Failed serializng data to JSON", jsex);
            }
            catch (ArgumentException arex)
            {
                throw new TransferPackageException("Failed writing data to JSON serializer", arex);
            }
            catch (IOException ioex)
            {
                throw new TransferPackageException("Failed writing data to JSON serializer", ioex);
            }
        }

        /// <summary>
        /// Deserializes a JSON substream in the zip to the object type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="zip"></param>
        /// <param name="filename"></param>
        /// <returns></returns>
        private T DeserializeJsonFile<T>(ZipFile zip, string filename) where T : class
        {
            var entry = zip.Entries.Where(e => e.FileName == filename).FirstOrDefault();
            if (entry == null)
            {
                return default(T);
            }
            try
            {
                using (var jreader = new JsonTextReader(new StreamReader(entry.OpenReader())))
                {
                    var serializer = new JsonSerializer();
                    serializer.NullValueHandling = NullValueHandling.Ignore;
                    return serializer.Deserialize<T>(jreader);
                }
            }
            catch (Ionic.Zlib.ZlibException ziex)
            {
                throw new TransferPackageException("Failed extracting JSON file from Transfer Package", ziex);
            }
            catch (ZipException zex)
            {
                throw new TransferPackageException("Failed extracting JSON file from Transfer Package", zex);
            }
            catch (JsonException jex)
            {
                throw new TransferPackageException("Failed deserializing JSON file extracted from Transfer Package", jex);
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the collection of items added to the package
        /// </summary>
        public ObservableCollection<PackageItem> Items
        {
            get
            {
                return _items;
            }
            private set
            {
                var changed = _items != value;
                _items = value;
                if (changed)
                    OnPropertyChanged("Items");
            }
        }

        #endregion Public Properties

        #region Internal Methods

        /// <summary>
        /// Retrieve the filelist from the package
        /// </summary>
        private void RetrieveManifest()
        {
            if (!File.Exists(TransferPackageFilename))
            {
                LoggingWrapper.Debug("Creating new transfer package {0}", TransferPackageFilename);
                // Rebuild the manifest in memory but don't save yet. No need to waste disk space.
                this.Items = new ObservableCollection<PackageItem>();
                return;
            }

            // Create the file, but delay saving to first write operation to
            // avoid the zip file being locked if other processes need to work with it.
            using (var zip = CreateZipFile())
            {
                this.Contributor = null;
                this.Contributor = DeserializeJsonFile<PR3Contributor>(zip,
                    CONTRIBUTOR_FILENAME);

                this.Items = null;
                var itemsList = DeserializeJsonFile<List<PackageItem>>(zip, FILELIST_FILENAME);
                if (itemsList != null)
                {
                    this.Items = new ObservableCollection<PackageItem>(itemsList);
                    return;
                }
                RebuildManifest(zip);
            }
        }

        /// <summary>
        /// Opens all entries in a zip file, reads the DataTypeCode entry and translates this
        /// into a PackageItem, adds to the collection and then writes the manifest back to
        /// the Zip.
        /// </summary>
        /// <param name="zip"></param>
        private void RebuildManifest(ZipFile zip)
        {
            LoggingWrapper.Debug("Rebuilding manifest for transfer package");
            var plist = new List<PackageItem>();
            foreach (var item in zip.Entries)
            {
                try
                {
                    XDocument doc = null;
                    try
                    {
                        doc = XmlHelpers.LoadWithFixes(item);
                    }
                    catch (XmlException xex)
                    {
                        LoggingWrapper.Error(string.Format("Could not load XML file {0}",
                            item.FileName), xex);
                        continue;
                    }
                    catch (IOException ioex)
                    {
                        LoggingWrapper.Error(string.Format("Could not load XML file {0}",
                            item.FileName), ioex);
                        continue;
                    }
                    plist.Add(new PackageItem(doc.Root));
                }
                catch (ZipException zex)
                {
                    LoggingWrapper.Error(string.Format("Error loading entry {0} when rebuilding manifest",
                        item.FileName), zex);
                }
            }
            this.Items = new ObservableCollection<PackageItem>(plist);
            SaveZipFile(zip);
        }

        /// <summary>
        /// Remove the json item from the manifest based on internal ID
        /// </summary>
        /// <param name="internalId"></param>
        private void RemoveManifestItem(string internalId)
        {
            RemoveManifestItems(new string[] { internalId });
        }

        /// <summary>
        /// Remove the json items from the manifest based on internal ids
        /// </summary>
        /// <param name="internalIds"></param>
        private void RemoveManifestItems(IEnumerable<string> internalIds)
        {
            foreach (var pi in Items.Where(pi => internalIds.Contains(pi.InternalID)).ToArray())
            {
                Items.Remove(pi);
            }
        }

        #endregion Internal Methods

        #region Public Static Methods

        /// <summary>
        /// Gets a value indicating that the transfer package is an Agency Export, meaning
        /// items will be referenced with AP Case Reference Number instead of territory IDs.
        /// </summary>
        public bool IsAgencyExport { get; private set; }

        /// <summary>
        /// Returns the transfer package filename
        /// </summary>
        public string TransferPackageFilename { get; private set; }

        /// <summary>
        /// Export level determining what content is exported when pages are added to
        /// the TransferPackage for writing.
        /// </summary>
        public ExportLevel ExportLevel { get; private set; }

        /// <summary>
        /// Create a transfer package with an explicit Agency export setting
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="isAgencyExport"></param>
        /// <param name="exportLevel"></param>
        /// <param name="attachRepo"></param>
        /// <param name="declarationRepo"></param>
        /// <returns></returns>
        public static PR3TransferPackage Create(string filename, bool isAgencyExport, ExportLevel exportLevel,
            DataRepository attachRepo, DataRepository declarationRepo, ReferenceDataCache referenceResolver)
        {
            LoggingWrapper.Info("Attempting to create or open transfer package {0} with export level {1}",
                    filename, exportLevel);
            return new PR3TransferPackage(filename, exportLevel, isAgencyExport)
            {
                _attachRepo = attachRepo,
                _declarationRepo = declarationRepo,
                _referenceResolver = referenceResolver
            };
        }

        /// <summary>
        /// Create a non-Agency export level transfer package
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="exportLevel"></param>
        /// <param name="attachRepo"></param>
        /// <param name="declarationRepo"></param>
        /// <returns></returns>
        public static PR3TransferPackage Create(string filename, ExportLevel exportLevel,
            DataRepository attachRepo, DataRepository declarationRepo, ReferenceDataCache referenceResolver)
        {
            LoggingWrapper.Info("Attempting to create or open transfer package {0} with export level {1}",
                    filename, exportLevel);
            return new PR3TransferPackage(filename, exportLevel)
            {
                _attachRepo = attachRepo,
                _declarationRepo = declarationRepo,
                _referenceResolver = referenceResolver
            };
        }

        /// <summary>
        /// Create a non-Agency export level transfer package by deleting existing file if it exists
        /// and creating a new one
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="exportLevel"></param>
        /// <param name="attachRepo"></param>
        /// <param name="declarationRepo"></param>
        /// <returns></returns>
        public static PR3TransferPackage Overwrite(string filename, ExportLevel exportLevel,
            DataRepository attachRepo, DataRepository declarationRepo, ReferenceDataCache referenceResolver)
        {
            LoggingWrapper.Info("Attempting to create or overwrite transfer package {0} with export level {1}",
                    filename, exportLevel);
            // New transfer package is requested, delete any existing file
            DeleteTransferPackage(filename);
            return new PR3TransferPackage(filename, exportLevel)
            {
                _attachRepo = attachRepo,
                _declarationRepo = declarationRepo,
                _referenceResolver = referenceResolver
            };
        }

        /// <summary>
        /// Save the transfer package filelist. Must be private to avoid corruption of zip file
        /// if it is being used, and the collections might be out of sync
        /// </summary>
        /// <param name="zip"></param>
        private void SaveZipFile(ZipFile zip)
        {
            // Attempt to write manifest
            try
            {
                if (Contributor != null)
                {
                    SerializeJsonFile(zip, CONTRIBUTOR_FILENAME, Contributor);
                }
                else if (zip.Entries.Any(ze => ze.FileName == CONTRIBUTOR_FILENAME))
                {
                    zip.RemoveEntry(CONTRIBUTOR_FILENAME);
                }

                if (Items != null)
                {
                    SerializeJsonFile(zip, FILELIST_FILENAME, Items);
                }
                else if (zip.Entries.Any(ze => ze.FileName == FILELIST_FILENAME))
                {
                    zip.RemoveEntry(FILELIST_FILENAME);
                }

                zip.Save();
            }
            catch (ZipException zex)
            {
                throw new TransferPackageException("Failed modifying ZIP file", zex);
            }
        }

        #endregion Public Static Methods

        /// <summary>
        /// Deletes a transfer package file
        /// </summary>
        /// <param name="filename"></param>
        private static void DeleteTransferPackage(string filename)
        {
            try
            {
                File.Delete(filename);
            }
            catch (ArgumentException aex)
            {
                LoggingWrapper.Error("Could not delete transfer package file {0}", filename);
                throw new TransferPackageException("Could not delete transfer package file", aex);
            }
            catch (IOException ioex)
            {
                LoggingWrapper.Error("Could not delete transfer package file {0}", filename);
                throw new TransferPackageException("Could not delete transfer package file", ioex);
            }
            catch (NotSupportedException nsex)
            {
                LoggingWrapper.Error("Could not delete transfer package file {0}", filename);
                throw new TransferPackageException("Could not delete transfer package file", nsex);
            }
            catch (UnauthorizedAccessException uaex)
            {
                LoggingWrapper.Error("Could not delete transfer package file {0}", filename);
                throw new TransferPackageException("Could not delete transfer package file", uaex);
            }
        }

        /// <summary>
        /// Gets or sets the function that reports whether a cancellation request
        /// is currently active.
        /// </summary>
        public Func<bool> DetectCancellation { get; set; }

        /// <summary>
        /// Internal constructor so the creation wrappers are used
        /// </summary>
        /// <param name="filename"></param>
        internal PR3TransferPackage(string filename, ExportLevel exportLevel)
        {
            if (filename == null)
            {
                throw new ArgumentException("Transport Package file name must be specified", "filename");
            }

            TransferPackageFilename = filename;
            ExportLevel = exportLevel;
            IsAgencyExport = Path.GetExtension(filename.ToLower()) == AGENCY_EXPORT_EXTENSION;

            RetrieveManifest();
        }

        internal PR3TransferPackage(string filename, ExportLevel exportLevel, bool isAgencyExport)
            : this(filename, exportLevel)
        {
            IsAgencyExport = isAgencyExport;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the package contributor (i.e. the exporter).
        /// </summary>
        public PR3Contributor Contributor
        {
            get
            {
                return _contributor;
            }

            set
            {
                var changed = _contributor != value;
                _contributor = value;
                if (changed)
                {
                    OnPropertyChanged(nameof(Contributor));
                }
            }
        }
        private PR3Contributor _contributor;

        /// <summary>
        /// Gets the source object responsible for returning data
        /// </summary>
        public PR3TransferPackageDataReader DataReader
        {
            get
            {
                if (_dataReader == null)
                {
                    _dataReader = new PR3TransferPackageDataReader(this, _attachRepo, _declarationRepo);
                }
                return _dataReader;
            }
        }
        private PR3TransferPackageDataReader _dataReader;

        /// <summary>
        /// Gets the object responsible for returning attachments
        /// </summary>
        public PR3TransferPackageAttachmentReader AttachmentReader
        {
            get
            {
                if (_attachmentReader == null)
                {
                    _attachmentReader = new PR3TransferPackageAttachmentReader(this);
                }
                return _attachmentReader;
            }
        }
        private PR3TransferPackageAttachmentReader _attachmentReader;

        /// <summary>
        /// Gets the object responsible for updating the Transfer Package
        /// </summary>
        public PR3TransferPackageDataManager DataManager
        {
            get
            {
                if (_dataManager == null)
                {
                    _dataManager = new PR3TransferPackageDataManager(this, ExportLevel, _attachRepo, _declarationRepo, _referenceResolver);
                    _dataManager.DetectCancellation += () => DetectCancellation?.Invoke() ?? false;
                    _dataManager.EntryWritten += e =>
                    {
                        // First remove any items matching the internal ID and then add the
                        // object to the collection
                        RemoveManifestItem(e.InternalID);
                        Items.Add(new PackageItem(e));
                    };
                    _dataManager.SubmissionWritten += e =>
                    {
                        // First remove any items matching the internal ID and then add the
                        // object to the collection
                        RemoveManifestItem(e.InternalID);
                        Items.Add(new PackageItem(e));
                    };
                    _dataManager.DataSaved += e => SaveZipFile(e);
                    _dataManager.DataRemoved += (e, ids) =>
                    {
                        if (Items != null)
                        {
                            RemoveManifestItems(ids);
                        }
                        SaveZipFile(e);
                    };
                }
                return _dataManager;
            }
        }
        private PR3TransferPackageDataManager _dataManager;

        #endregion Properties
    }
}
