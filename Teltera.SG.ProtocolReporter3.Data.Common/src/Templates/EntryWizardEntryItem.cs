using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Class models an new Entry wizard item
    /// </summary>
    public class EntryWizardEntryItem
    {
        /// <summary>
        /// Gets and sets the Structure containing the entry article code and displayname
        /// </summary>
        public ArticleInfo ArticleInfo { get; set; }
        /// <summary>
        /// Gets or sets an Adaptive description for this Entry (such as N311, N311, N313...,N311b1-4Motor Exhaust Gas Treatment Centre)
        /// </summary>
        public string Description { get; set; }

        public string DisplayText
        {
            get
            {
                return string.Format("{0} [{1}]", Description, ArticleInfo.ID);
            }
        }

        public EntryWizardEntryItem()
        {

        }
        /// <summary>
        /// Initializes a new instance of the new entry wizardEntry item class
        /// </summary>
        /// <param name="articleInfo">the ArticleInfo, must not be null</param>
        /// <param name="description">the description for the entry, must not be null</param>
        public EntryWizardEntryItem(ArticleInfo articleInfo, string description)
        {
            this.ArticleInfo = articleInfo;
            Description = description;
        }
        /// <summary>
        /// Initializes a new instance of the Entry Wizard Entry item
        /// </summary>
        /// <param name="articleInfo">the ArticleInfo, must not be null</param>
        public EntryWizardEntryItem(ArticleInfo articleInfo)
        {
            this.ArticleInfo = articleInfo;
            Description = articleInfo.DisplayName;
        }
    }
}
