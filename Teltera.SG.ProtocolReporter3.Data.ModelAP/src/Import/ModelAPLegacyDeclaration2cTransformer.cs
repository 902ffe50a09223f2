/*
 * Sets a 2c declaration's agency request number as text and its request date through
 * FirstDateTimeValueForKeys, reading the legacy "Agency Request Number" and "Agency Request Date"
 * keys. Any declaration that is not a Declaration2c is skipped.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP.Import
{
    public class ModelAPLegacyDeclaration2cTransformer : LegacyDeclarationTransformer
    {
        public ModelAPLegacyDeclaration2cTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
            // Nothing
        }

        public override void Execute(PR3Declaration declaration)
        {
            Declaration2c declaration2c = declaration as Declaration2c;
            if (declaration2c != null)
            {
                declaration2c.AgencyRequestNumber = dataTracker.FirstValueForKeys("AgencyRequestNumber", "Agency Request Number");
                // There is no existence check, so both fields take whatever the tracker returns,
                // even when a key is absent.
                declaration2c.AgencyRequestDate = dataTracker.FirstDateTimeValueForKeys("AgencyRequestDate", "Agency Request Date");
            }
        }
    }
}
