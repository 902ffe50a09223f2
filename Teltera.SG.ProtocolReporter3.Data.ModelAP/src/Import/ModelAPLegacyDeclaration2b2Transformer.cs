/*
 * Fills the agency request number and date of a 2b2 declaration from the legacy "Agency Request
 * Number" and "Agency Request Date" keys. The date is read through FirstDateTimeValueForKeys, and
 * declarations of any other type pass through unchanged.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyDeclaration2b2Transformer : LegacyDeclarationTransformer
    {
        public ModelAPLegacyDeclaration2b2Transformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Declaration declaration)
        {
            Declaration2b2 declaration2b2 = declaration as Declaration2b2;
            if (declaration2b2 != null)
            {
                declaration2b2.AgencyRequestNumber = dataTracker.FirstValueForKeys("AgencyRequestNumber", "Agency Request Number");
                // Both properties are assigned unconditionally, so whatever the tracker returns
                // for an absent key replaces the existing value.
                declaration2b2.AgencyRequestDate = dataTracker.FirstDateTimeValueForKeys("AgencyRequestDate", "Agency Request Date");
            }
        }
    }
}
