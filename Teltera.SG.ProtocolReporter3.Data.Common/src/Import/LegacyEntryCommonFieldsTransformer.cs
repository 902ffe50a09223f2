using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using System;
using System.Collections.Generic;
using System.Data;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public class LegacyEntryCommonFieldsTransformer : LegacyEntryTransformer
    {
        /// <summary>
        /// The entry status to use
        /// </summary>
        private PR3EntryStatus _status;

        /// <summary>
        /// The Article 2 tab legacy conversion value
        /// </summary>
        private string _apArticle;

        /// <summary>
        /// Optional StateTemplateDefaults to utilize for default state information
        /// </summary>
        private StateTemplateDefaults _defaults;

        /// <summary>
        /// The lookup table id to use when doing state lookups
        /// </summary>
        private string _stateLookupTableID;

        public LegacyEntryCommonFieldsTransformer(LegacyDataCollectionChangeTracker dataTracker, PR3EntryStatus status, string apArticle,
                                                  string stateLookupTableID, StateTemplateDefaults defaults = null)
            : base(dataTracker)
        {
            _status = status;
            _apArticle = apArticle;
            _defaults = defaults;
            _stateLookupTableID = stateLookupTableID;
        }

        public override void Execute(PR3Entry entry)
        {
            // default status
            TransformStatus(entry);

            // default AP Article
            TransformAPArticle(entry);

            // INFCIRC
            TransformINFCIRC(entry);

            // entry number
            TransformEntryNumber(entry);

            // declaration number
            TransformDeclarationNumber(entry);

            // declarable comments
            TransformDeclarableComments(entry);

            // state and state code
            TransformState(entry, _defaults, _stateLookupTableID);
        }

        /// <summary>
        /// transform the status
        /// </summary>
        /// <param name="entry"></param>
        private void TransformStatus(PR3Entry entry)
        {
            entry.Status = _status;
        }

        /// <summary>
        /// transform the AP article
        /// </summary>
        /// <param name="entry"></param>
        private void TransformAPArticle(PR3Entry entry)
        {
            entry.APArticle = _apArticle;
        }

        /// <summary>
        /// transform the entry number
        /// </summary>
        /// <param name="entry"></param>
        private void TransformEntryNumber(PR3Entry entry)
        {
            entry.EntryNumber = dataTracker.FirstIntValueForKeys("EntryNumber");
        }

        /// <summary>
        /// transform the declaration number
        /// </summary>
        /// <param name="entry"></param>
        private void TransformDeclarationNumber(PR3Entry entry)
        {
            entry.DeclarationNumber = dataTracker.FirstIntValueForKeys("DeclarationNumber",
                                                                       "Declaration Number");
        }

        /// <summary>
        /// transform the INFCIRC
        /// </summary>
        /// <param name="entry"></param>
        private void TransformINFCIRC(PR3Entry entry)
        {
            entry.INFCIRC = dataTracker.FirstValueForKeys("INFCIRC", "INFCIRC Number");
        }

        /// <summary>
        /// transform the declarable comments
        /// </summary>
        /// <param name="entry"></param>
        private void TransformDeclarableComments(PR3Entry entry)
        {
            entry.DeclarableComments = dataTracker.FirstValueForKeys("Comments",
                                                                      "Comments");
        }

        /// <summary>
        /// Transform the legacy state into the PR3 state
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="defaults"></param>
        /// <param name="stateLookupTableID"></param>
        /// <returns></returns>
        private void TransformState(PR3Entry entry, StateTemplateDefaults defaults, string stateLookupTableID)
        {
            LegacyDataItemTracked state = dataTracker.ValueForKeys("StateName", "State Name",
                                                                   "State(Source) Name");
            if (state == null)
            {
                // no state info, so no state code info
                return;
            }

            if (defaults != null)
            {
                // we don't want to allow any state except the one in the defaults here
                if (state.Value.ToUpper() == defaults.State.ToUpper())
                {
                    entry.State = defaults.State;
                    entry.StateCode = defaults.StateCode;
                    state.Visited = true;
                    return;
                }
            }
            else
            {
                // no defaults -- this is for states that aren't templated e.g. sites state selection

                Dictionary<string, object> conditions = new Dictionary<string, object> { { "Name", state.Value } };
                // try straight up match
                DataRow stateRow = LookupHelpers.GetRowByQuery(stateLookupTableID, conditions);
                if (stateRow != null)
                {
                    entry.State = stateRow["Name"].ToString();
                    entry.StateCode = stateRow["TELTERACode"].ToString();
                    state.Visited = true;
                    return;
                }


                // try DPRK conversion -- search for legacy value and translate into a PR3 name
                stateRow = LookupHelpers.GetRowByPrefixQuery(stateLookupTableID, conditions);
                if (stateRow != null)
                {
                    entry.State = state.Value; // we keep the old name so it shows on forms verbatim
                    entry.StateCode = stateRow["TELTERACode"].ToString();
                    state.Visited = true;
                    return;
                }

                // ditch whatever it was going to be, we didn't find anything

            }
        }
    }
}
