#region References
using System.Diagnostics;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a4Transformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a(4) legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a4Transformer : LegacyEntryTransformer
    {
        #region Constructors
        /// <summary>
        /// Only the tracker is passed on, because nothing here parses quantities or needs a
        /// culture.
        /// </summary>
        public ModelAPLegacyEntry2a4Transformer(LegacyDataCollectionChangeTracker dataTracker) : base(dataTracker)
        {
        }
        #endregion
        #region Public
        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a4 entry2a4)
            {
                TransformAnnexI(entry2a4);
                TransformLocation(entry2a4);
                TransformDescriptionOfScaleOfOperation(entry2a4);
            }
        }
        #endregion
        #region Private

        private void TransformAnnexI(Entry2a4 entry2a4)
        {
            // Parentheses are stripped from the legacy text first. It is then resolved through the
            // inherited grouped lookup against "Model AnnexI", with "GroupID", "Value" and
            // "Description" as the columns and "ModelAP" as the last argument.
            entry2a4.AnnexI = GetGroupedLookupValue(StripParenthesis(dataTracker.FirstValueForKeys("AnnexI", "Annex I Item")), "Model AnnexI", "GroupID", "Value", "Description", "ModelAP");
        }

        private void TransformLocation(Entry2a4 entry2a4)
        {
            // This step is skipped when Locations is null.
            if (entry2a4.Locations != null)
            {
                entry2a4.Locations.AddIfNotNull(dataTracker.FirstPR3LocationValueForKeys("Location", "Location"));
            }

        }
        private void TransformDescriptionOfScaleOfOperation(Entry2a4 entry2a4)
        {
            // The scale description is stored in BriefDescription.
            entry2a4.BriefDescription = dataTracker.FirstValueForKeys("ScaleDescription", "Description of Scale of Operations");
        }
        #endregion
    }
}
