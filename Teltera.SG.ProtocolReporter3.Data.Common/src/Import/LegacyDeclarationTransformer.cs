/*
 * Base for the legacy declaration import steps: it holds the change tracker shared by subclasses,
 * and its Execute does nothing unless overridden.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

    public abstract class LegacyDeclarationTransformer
    {
        protected LegacyDataCollectionChangeTracker dataTracker;

        public LegacyDeclarationTransformer(LegacyDataCollectionChangeTracker dataTracker)
        {
            this.dataTracker = dataTracker;
        }

        public virtual void Execute(PR3Declaration declaration) { }
    }
}
