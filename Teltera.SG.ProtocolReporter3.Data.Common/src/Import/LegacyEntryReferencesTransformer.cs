/*
 * Parses the first legacy "Reference" value into references and appends them to the entry.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyEntryReferencesTransformer : LegacyEntryTransformer
    {
        public LegacyEntryReferencesTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // no need to do anything
        }

        public override void Execute(PR3Entry entry)
        {
            PR3Reference[] references;            
            // When References is null the tracker is not queried, so the item stays unvisited for
            // UnvisitedValuesToComments; otherwise it is marked visited even if parsing fails, and
            // a missing key passes an empty string.
            if (entry.References != null &&
                PR3Reference.TryParse(dataTracker.FirstValueForKeys("Reference"), out references))
            {
                foreach (PR3Reference r in references)
                {
                    entry.References.Add(r);
                }
            }

        }
    }
}
