using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Import;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// This class is the factory class which must create the Legacy Imports and Transformations as defined by the template
    /// </summary>
    public abstract class LegacyDataObjectFactoryBase
    {
        /// <summary>
        /// Gets the <c>LegacyImportBase</c> object implementation associated with this plugin
        /// </summary>
        public virtual LegacyImportBase LegacyImport { get; protected set; }
        /// <summary>
        /// Gets the <c>LegacyTransformBase</c> object implementation associated with this plugin
        /// </summary>
        public virtual LegacyTransformBase LegacyTransform { get; protected set; }
    }
}
