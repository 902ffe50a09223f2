/*
 * Sets up the legacy data import for this model by assigning a ModelAPLegacyImport and a
 * ModelAPLegacyTransform, built from the given data template, to the base class in the
 * constructor.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.ModelAP.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.ModelAP
{
    public class ModelAPLegacyDataObjectFactory : LegacyDataObjectFactoryBase
    {
        public ModelAPLegacyDataObjectFactory(ModelAPDataTemplate plugin)
        {
            this.LegacyImport = new ModelAPLegacyImport();
            this.LegacyTransform = new ModelAPLegacyTransform(plugin);
        }
    }
}
