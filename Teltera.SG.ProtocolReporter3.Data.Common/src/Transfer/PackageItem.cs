using System;
using System.Xml.Linq;
using System.Collections.Generic;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Transfer
{
    /// <summary>
    /// Class that represents the header information for an item in the Transfer Package.
    /// When added to the package an instance of this class is created and the relevant
    /// details retrieved from the XML element being added.
    /// </summary>
    public class PackageItem
    {
        #region Public Constants

        public const string DATATYPE_ENTRY = "Entry";
        public const string DATATYPE_SUBMISSION = "Submission";

        #endregion Public Constants

        /// <summary>
        /// Gets or sets the name of the root element. This is used to identify the datatype when
        /// loaded and there after.
        /// </summary>
        public string DataType { get; set; }

        /// <summary>
        /// Gets or sets the internal ID of the item
        /// </summary>
        public string InternalID { get; set; }

        /// <summary>
        /// Gets or sets the display title of the object
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// WPF XAML ObjectTitle wrapper for getting title
        /// </summary>
        public string ObjectTitle => Title;

        /// <summary>
        /// Gets or sets the data template code of the object (e.g. WWER500_Annex1A2)
        /// </summary>
        public string DataTemplateCode { get; set; }

        /// <summary>
        /// Gets or sets additional protocol article metadata
        /// </summary>
        public string APArticle { get; set; }

        /// <summary>
        /// For entries, specify any local ID. APArticle or OtherProvision contents
        /// </summary>
        public string LocalID { get; set; }

        /// <summary>
        /// Gets or sets the submission date of the item
        /// </summary>
        public DateTime? SubmissionDate { get; set; }

        /// <summary>
        /// Gets or sets the start of the reporting period for the item
        /// </summary>
        public DateTime? ReportPeriodStart { get; set; }

        /// <summary>
        /// Gets or sets the end of the reporting period for the item
        /// </summary>
        public DateTime? ReportPeriodEnd { get; set; }

        /// <summary>
        /// Gets or sets the last modified date of the item in the transfer package
        /// </summary>
        public DateTime? LastModified { get; set; }

        /// <summary>
        /// Gets or sets the created date of the item
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// Gets or sets the list of entry headers containued in the item
        /// </summary>
        public List<PackageItem> EntryHeaders { get; set; }

        /// <summary>
        /// Parameterless constructor for deserialization
        /// </summary>
        public PackageItem()
        {
        }

        /// <summary>
        /// Constructor for creating a package item from an entry
        /// </summary>
        /// <param name="entry"></param>
        public PackageItem(PR3Entry entry)
        {
            DataType = DATATYPE_ENTRY;
            InternalID = entry.InternalID;
            Title = entry.ObjectTitle;
            DataTemplateCode = entry.DataTemplateCode;
            APArticle = entry.APArticle;
            LocalID = entry.LocalID;
            ReportPeriodStart = entry.ReportingPeriodStart;
            ReportPeriodEnd = entry.ReportingPeriodEnd;
            SubmissionDate = null;
            LastModified = entry.LastModified;
            Created = entry.Created;
        }

        /// <summary>
        /// Constructor for creating a package item from a submission
        /// </summary>
        /// <param name="submission"></param>
        public PackageItem(PR3Submission submission)
        {
            DataType = DATATYPE_SUBMISSION;
            InternalID = submission.InternalID;
            Title = submission.ObjectTitle;
            DataTemplateCode = submission.DataTemplateCode;
            APArticle = submission.APArticle;
            LocalID = string.Empty;
            ReportPeriodStart = null;
            ReportPeriodEnd = null;
            LastModified = submission.LastModified;
            Created = submission.Created;
            SubmissionDate = submission.SubmissionDate;
            EntryHeaders = submission.Declarations.SelectMany(dec => dec.Entries)
                .Select(ent => new PackageItem(ent)).ToList();
        }

        /// <summary>
        /// Constructor for creating a package item from an XML element
        /// </summary>
        /// <param name="xml"></param>
        public PackageItem(XElement xml)
        {
            DataType = xml.Name.LocalName;
            InternalID = xml.GetAttributeOrElementValueIfExists("InternalID");
            Title = xml.GetAttributeOrElementValueIfExists("Title");
            DataTemplateCode = xml.GetAttributeOrElementValueIfExists("DataTemplateCode");
            APArticle = xml.GetAttributeOrElementValueIfExists("APArticle");
            LocalID = xml.GetAttributeOrElementValueIfExists("LocalID");
            ReportPeriodStart = TryParseDateTime(xml.GetAttributeOrElementValueIfExists("ReportingPeriodStart"));
            ReportPeriodEnd = TryParseDateTime(xml.GetAttributeOrElementValueIfExists("ReportingPeriodEnd"));
            LastModified = TryParseDateTime(xml.GetAttributeOrElementValueIfExists("LastModified"));
            Created = TryParseDateTime(xml.GetAttributeOrElementValueIfExists("Created"));
            SubmissionDate = TryParseDateTime(xml.GetAttributeOrElementValueIfExists("SubmissionDate"));

            EntryHeaders = ReadSubmissionEntries(xml);
        }

        /// <summary>
        /// Reads the entries from a DataSubmission
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        private List<PackageItem> ReadSubmissionEntries(XElement xml)
        {
            var decs = xml.Element("Declarations");
            if (decs == null) return null;
            var ents = decs.Elements();
            if (ents == null) return null;
            var entriesElements = ents.Select(dec => dec.Element("Entries")).Where(elm => elm != null);
            if (entriesElements == null) return null;
            return entriesElements.SelectMany(ec => ec.Elements()).Select(ent => new PackageItem(ent)).ToList();
        }

        /// <summary>
        /// Try to parse the date value, otherwise return null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private DateTime? TryParseDateTime(string value)
        {
            try
            {
                return DateTime.Parse(value);
            }
            catch
            {
                return null;
            }
        }
    }
}
