/*
 * Builds a 2c entry's single Response field from two legacy keys, the agency question and the
 * response text; entries of other types are ignored.
 */
using System;

using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyEntry2cTransformer : LegacyEntryTransformer
    {
        public ModelAPLegacyEntry2cTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Entry entry)
        {
            Entry2c entry2c = entry as Entry2c;
            if (entry2c != null)
            {
                string agencyQuestion = dataTracker.FirstValueForKeys("AgencyQuestion", "Agency Question");
                string response = dataTracker.FirstValueForKeys("Response", "Response (Amplification and clarification)");

                // A non-blank question is folded in with labelled blocks. For example, question
                // "Q" and response "R" give "Question:", "Q", a blank line, "Response:" and "R" on
                // separate lines, and a null response becomes empty text there. Otherwise only the
                // response is stored.
                if (!String.IsNullOrWhiteSpace(agencyQuestion))
                {
                    entry2c.Response = String.Format("Question:{0}{1}{0}{0}Response:{0}{2}", Environment.NewLine, agencyQuestion, response);
                }
                else
                {
                    entry2c.Response = response;
                }
            }
        }
    }
}
