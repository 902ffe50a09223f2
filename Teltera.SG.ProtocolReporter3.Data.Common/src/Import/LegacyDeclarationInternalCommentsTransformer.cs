/*
 * Appends text built by the tracker from its unvisited values onto the declaration's internal
 * comments, preserving any real existing comment.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

    public class LegacyDeclarationInternalCommentsTransformer : LegacyDeclarationTransformer
    {
        public LegacyDeclarationInternalCommentsTransformer(LegacyDataCollectionChangeTracker dataTracker)
            : base(dataTracker)
        {
        }

        public override void Execute(PR3Declaration declaration)
        {
            // Null or whitespace-only comments are reset to empty first, so stray whitespace is
            // dropped before the appended text.
            if (string.IsNullOrWhiteSpace(declaration.InternalComments))
            {
                declaration.InternalComments = string.Empty;
            }

            declaration.InternalComments += dataTracker.UnvisitedValuesToComments();
        }
    }
}
