using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Class which models an Entry Wizard Group
    /// </summary>
    public class EntryWizardEntryGroup
    {
        /// <summary>
        /// Gets or sets a name for the Entries Group (EntryRelatedAttachments for example)
        /// </summary>
        public string GroupName { get; set; }
        /// <summary>
        /// Gets or sets an Enumerable collection of EntryWizardEntryItem objects that shall appear within this group
        /// </summary>
        public IEnumerable<EntryWizardEntryItem> GroupEntries { get; set; }
        /// <summary>
        /// Initializes a new instance of the new entry wizardEntry group.
        /// </summary>
        /// <param name="groupName">Name of the group.</param>
        public EntryWizardEntryGroup(string groupName)
        {
            GroupName = groupName;
        }
    }
}
