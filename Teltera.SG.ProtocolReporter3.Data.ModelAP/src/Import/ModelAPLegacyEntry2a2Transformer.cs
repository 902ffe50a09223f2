/*
 * Copies the agreed-information text of a 2a(2) entry from the shared tracker under either of two
 * keys; any other entry type is left unchanged.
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
    /// <c>ModelAP2a2Transformer</c>
    /// </summary>
    /// <para>Purpose: stores conversion process for Model AP 2a(2) legacy entry conversion</para>
    [DebuggerDisplay("{Debugging}")]
    public class ModelAPLegacyEntry2a2Transformer : LegacyEntryTransformer
    {
        #region Constructors
        public ModelAPLegacyEntry2a2Transformer(LegacyDataCollectionChangeTracker dataTracker) : base(dataTracker)
        {
        }
        #endregion
        #region Public
        public override void Execute(PR3Entry entry)
        {
            if (entry is Entry2a2 entry2a2)
            {
                // The value is assigned unconditionally with no table check, so the tracker's
                // result for absent keys replaces any existing text.
                entry2a2.AgreedInformation = dataTracker.FirstValueForKeys("AgreedInformation", "Agreed Information");
            }
        }
        #endregion
     }
}
