/*
 * Describes one document attached to a declaration: its title, type, description and a reference
 * to stored file data, with change notification and export metadata on each property. Setting
 * Title or FileExtension rebuilds the cached download filename and notifies both the property and
 * Filename, and Filename also builds the cache lazily when read. RemoveFile detaches the stored
 * file but keeps the title and description.
 */
using System;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Search;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;
using Newtonsoft.Json;

namespace Teltera.SG.ProtocolReporter3.Data.Common.DataTypes
{
    [Serializable]
    [PR3ExportableClass("Document")]
    public class PR3Document : PropertyChangeBase, IIndexable
    {
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable)]
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                // Title is part of the generated filename, so the cache is rebuilt before
                // listeners hear of either change; setters here notify on every assignment,
                // whether the value changed or not.
                GenerateFilename();
                OnPropertyChanged("Title");
                OnPropertyChanged("Filename");
            }
        }

        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string OriginalFilename
        {
            // This is the filename at the time the document was uploaded by the sender or downloaded
            // by the recipient. This sets the default filename for downloading the document. This is interanl, and not nessesarily what the document is called in the database
            get { return _originalFilename; }
            set
            {
                _originalFilename = value;
                OnPropertyChanged("OriginalFilename");
            }
        }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string FileExtension
        {
            get { return _fileExtension; }
            set
            {
                _fileExtension = value;
                // A new extension changes the filename just as a new title does.
                GenerateFilename();
                OnPropertyChanged("FileExtension");
                OnPropertyChanged("Filename");
            }
        }
        [PR3ExportableField(XmlExportStructure.ElementCData, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }
        [PR3ExportableField(XmlExportStructure.SingleValueElement, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string DocumentType
        {
            get { return _documentType; }
            set
            {
                _documentType = value;
                OnPropertyChanged("DocumentType");
            }
        }
        [IgnoredInChecksum]
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string AttachedDataID
        {
            get { return _attachedDataId; }
            set
            {
                _attachedDataId = value;
                OnPropertyChanged("AttachedDataID");
            }
        }
        [JsonIgnore]
        public string Filename
        {
            get
            {
                // A null cache is rebuilt on each read, and it stays null whenever the title has
                // no dot and no extension is set, so such a document has no filename.
                if (_filename == null)
                {
                    GenerateFilename();
                }
                return _filename;
            }
        }
        private void GenerateFilename()
        {
            // A filename is produced only when an extension is set or the title itself contains a
            // dot, as in "Report.docx". A blank title becomes "Untitled", and a dot is inserted
            // only if the extension lacks one. Example: Title "Report" with extension "pdf" gives
            // "Report.pdf" before sanitizing, while Title "Report" with no extension gives null.
            if (!string.IsNullOrWhiteSpace(FileExtension) || Title != null && Title.Contains("."))
            {
                _filename = (
                    (string.IsNullOrWhiteSpace(Title) ? "Untitled" : Title) +
                    (FileExtension != null && !FileExtension.StartsWith(".") ? "." : string.Empty) +
                    FileExtension
                    ).ToSanitizedFilename();
            }
            else
            {
                _filename = null;
            }
        }

        public override string ToString()
        {
            // May return null when no title is set.
            return Title;
        }

        public void IndexForSearch(IndexingResult result)
        {
            // Only the description and title are indexed; file fields are left out.
            result.IndexField("Description", Description);
            result.IndexField("Title", Title);
        }

        /// <summary>
        /// Clears the link to stored data along with the extension and original name. Because the
        /// FileExtension setter regenerates Filename, it becomes null unless the title contains a
        /// dot. Title, description, type and AttachmentTempFile keep their values.
        /// </summary>
        public void RemoveFile()
        {
            AttachedDataID = null;
            FileExtension = null;
            OriginalFilename = null;
        }

        [IgnoredInChecksum]
        [PR3ExportableField(XmlExportStructure.Attribute, null, ExportLevel.Internal, XmlNodeRequired.Required, ExportLevel = ExportLevel.Declarable, FieldType = XmlNodeRequired.Optional)]
        public string AttachmentTempFile
        {
            get { return _attachmentTempFile; }
            set
            {
                // Unlike the other setters, no change notification is raised here.
                _attachmentTempFile = value;
            }
        }
        private string _title;
        private string _fileExtension;
        private string _description;
        private string _documentType;
        private string _attachedDataId;
        private string _attachmentTempFile;

        [JsonIgnore]
        private string _filename;
        [JsonIgnore]
        private string _originalFilename;
    }
}
