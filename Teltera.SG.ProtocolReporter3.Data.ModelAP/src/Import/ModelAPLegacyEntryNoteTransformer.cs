/*
 * Copies the legacy "General Description" value into a note entry's GeneralDescription, passing
 * "Description" as the target name. Any entry that is not an EntryNote is left alone, and nothing
 * else on the note is set.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntryNoteTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntryNoteTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            EntryNote entryNote = entry as EntryNote;
            if (entryNote != null)
            {
                entryNote.GeneralDescription = dataTracker.FirstValueForKeys("Description", "General Description");
            }
        }
    }
}
