/*
 * Works like ModelAPLegacyEntryNoteTransformer, but first stamps APArticle with the fixed text
 * "Note" and then copies the legacy "General Description" into GeneralDescription. Entries that
 * are not an EntryNote are skipped.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntryNoteTransformer2 : LegacyEntryTransformer
    {
        public ModelAPLegacyEntryNoteTransformer2(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            EntryNote entryNote = entry as EntryNote;
            if (entryNote != null)
            {
                entryNote.APArticle = "Note";
                entryNote.GeneralDescription = dataTracker.FirstValueForKeys("Description", "General Description");
            }
        }
    }
}
