using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyEntryInternalCommentsTransformer : LegacyEntryTransformer
    {
        public LegacyEntryInternalCommentsTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // no need to do anything
        }

        public override void Execute(PR3Entry entry)
        {
            if (entry.InternalComments == null)
            {
                entry.InternalComments = string.Empty;
            }

            // get all values in the legacy declaration data that weren't part of another item we transformed and put them in InternalComments
            entry.InternalComments += dataTracker.UnvisitedValuesToComments();
        }
    }
}
