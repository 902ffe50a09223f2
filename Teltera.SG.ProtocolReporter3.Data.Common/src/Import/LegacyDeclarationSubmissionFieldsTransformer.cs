/*
 * Resolves the legacy state name held in the tracker into the State and StateCode of a submission
 * passed at construction. Execute ignores its declaration argument and writes only to that
 * submission. When template defaults are supplied, the name is only compared with the default
 * state. Otherwise the state lookup table is searched, first by exact name and then by prefix.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    using System;
    using System.Collections.Generic;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
    using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

    public class LegacyDeclarationSubmissionFieldsTransformer : LegacyDeclarationTransformer
    {
        private PR3Submission _submission;
        private StateTemplateDefaults _defaults;
        private string _stateLookupTableID;

        public LegacyDeclarationSubmissionFieldsTransformer(LegacyDataCollectionChangeTracker dataTracker, PR3Submission submission, string stateLookupTableID, StateTemplateDefaults defaults = null)
            : base(dataTracker)
        {
            _submission = submission;
            _defaults = defaults;
            _stateLookupTableID = stateLookupTableID;
        }

        public override void Execute(PR3Declaration declaration)
        {
            TransformState(_submission, _defaults, _stateLookupTableID);
        }

        private void TransformState(PR3Submission submission, StateTemplateDefaults defaults, string stateLookupTableID)
        {
            LegacyDataItemTracked stateName = dataTracker.ValueForKeys("StateName", "State Name", "State(Source) Name");
            // With no state item under any of the three key spellings, the submission is left
            // untouched.
            if (stateName == null)
                return;

            if (defaults != null)
            {
                // The ToUpper comparison ignores case: a legacy value ALPHA matches a default
                // State of Alpha, and the submission then takes the default's own spelling and
                // code. A mismatch leaves the submission unchanged, and no table lookup is
                // attempted.
                if (stateName.Value.ToUpper() == defaults.State.ToUpper())
                {
                    submission.State = defaults.State;
                    submission.StateCode = defaults.StateCode;
                    stateName.Visited = true;
                }
            }
            else
            {
                var queryValues = new Dictionary<string, object> { { "Name", stateName.Value } }; // narrow set of queryValues

                // First check by name
                var telteraCodeRow = LookupHelpers.GetRowByQuery(stateLookupTableID, queryValues, null, null);
                if (telteraCodeRow != null)
                {
                    submission.State = telteraCodeRow["Name"].ToString();
                    submission.StateCode = telteraCodeRow["TELTERACode"].ToString();
                    stateName.Visited = true;
                    return;
                }

                // Then check other codes
                var others = LookupHelpers.GetRowByPrefixQuery(stateLookupTableID, queryValues, null, null);
                if (others != null)
                {
                    // A prefix match keeps the legacy text as State rather than the row's name;
                    // only the code comes from the row.
                    submission.State = stateName.Value;
                    submission.StateCode = others["TELTERACode"].ToString();
                    stateName.Visited = true;

                }
            }
        }
    }
}
