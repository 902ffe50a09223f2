/*
 * Fills a 2a(3) building entry from legacy data in three independent steps: a facility code, a
 * building identifier and a description. All three are read as text through the shared tracker,
 * with no table checks.
 */
#region References
using System.Diagnostics;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;
#endregion

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    /// <summary>
    /// <c>ModelAP2a3Transformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a(3) legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a3Transformer : LegacyEntryTransformer
    {
        #region Constructors
        /// <summary>
        /// Takes no culture because no quantities are read.
        /// </summary>
        public ModelAPLegacyEntry2a3Transformer(LegacyDataCollectionChangeTracker dataTracker) : base(dataTracker)
        {
        }
        #endregion
        #region Public
        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a3 entry2a3)
            {
                TransformFacilityOnSite(entry2a3);
                TransformBuilding(entry2a3);
                TransformGeneralDescription(entry2a3);
            }
        }
        #endregion
        #region Private

        private void TransformFacilityOnSite(Entry2a3 entry2a3)
        {
            // Three legacy labels are tried, including "Facility(ies) on Site".
            string facilityLof = dataTracker.FirstValueForKeys("FacilityLOFCode", "Facility/LOF Code", "Facility(ies) on Site");
            // A blank code or a missing FacilityLofCodes collection adds nothing.
            if (!string.IsNullOrWhiteSpace(facilityLof) && entry2a3.FacilityLofCodes != null)
            {
                // Only FacilityCode is set on the new identifier, and it is appended after any
                // existing ones.
                entry2a3.FacilityLofCodes.Add(new FacilityLofIdentifier() { FacilityCode = facilityLof });
            }

           
        }

        private void TransformBuilding(Entry2a3 entry2a3)
        {
            entry2a3.BuildingID = dataTracker.FirstValueForKeys("Building", "Building");
        }

        private void TransformGeneralDescription(Entry2a3 entry2a3)
        {
            // The general description is stored in Use.
            entry2a3.Use = dataTracker.FirstValueForKeys("Description", "General Description", "General Description, Including Use and Contents");
        }
        #endregion
    }
}
