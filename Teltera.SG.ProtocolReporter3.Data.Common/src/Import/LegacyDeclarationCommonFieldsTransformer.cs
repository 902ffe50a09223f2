/*
 * Copies the common header fields of a legacy declaration from the shared change tracker onto a
 * PR3Declaration: its number, INFCIRC, comments, type, and reporting period start and end. Execute
 * runs each field step once, in a fixed order. Each step asks the tracker for a value under a list
 * of alternative key spellings and assigns the result directly. Only the type step uses a lookup
 * table, whose ID is given at construction. Within this file, only that step sets an item's
 * Visited flag, and it does so only when the lookup resolves the value.
 */
namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    using System;
    using System.Collections.Generic;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;
    using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

    public class LegacyDeclarationCommonFieldsTransformer : LegacyDeclarationTransformer
    {
        /// <summary>
        /// ID of the lookup table whose rows map legacy type text (column Value) to an Index
        /// column; used only by TrySetDeclarationType.
        /// </summary>
        string _declarationTypeLookupTableID;

        public LegacyDeclarationCommonFieldsTransformer(LegacyDataCollectionChangeTracker dataTracker, string declarationTypeLookupTableID)
            : base(dataTracker)
        {
            _declarationTypeLookupTableID = declarationTypeLookupTableID;
        }

        public override void Execute(PR3Declaration declaration)
        {
            TransformDeclarationNumber(declaration);
            TransformINFCIRC(declaration);
            TransformComments(declaration);
            TransformDeclarationType(declaration);
            TransformDeclarationPeriodStartDate(declaration);
            TransformDeclarationPeriodEndDate(declaration);
        }

        private void TransformDeclarationNumber(PR3Declaration declaration)
        {
            declaration.DeclarationNumber = dataTracker.FirstIntValueForKeys("DeclarationNumber", "Declaration Number");
        }

        private void TransformINFCIRC(PR3Declaration declaration)
        {
            declaration.INFCIRC = dataTracker.FirstValueForKeys("INFCIRC", "INFCIRC Number");
        }

        private void TransformDeclarationType(PR3Declaration declaration)
        {
            // An explicit type item is preferred; the comments item is consulted only when no type
            // item exists at all, not when a type item exists but fails to match.
            LegacyDataItemTracked declarationType = dataTracker.ValueForKeys("DeclarationType", "Declaration Type");
            if (declarationType != null)
            {
                if (TrySetDeclarationType(declaration, declarationType.Value))
                {
                    // Visited is set only after a row matched, so an unrecognised type value stays
                    // unvisited.
                    declarationType.Visited = true;
                }
            }
            else
            {
                LegacyDataItemTracked declarationComments = dataTracker.ValueForKeys("Comments", "Comments");
                if (declarationComments != null)
                {
                    // This fallback reads the comments text as a type; the result is ignored, and
                    // the comments item's Visited flag is left unchanged even on a match.
                    TrySetDeclarationType(declaration, declarationComments.Value);
                }
            }
        }

        private bool TrySetDeclarationType(PR3Declaration declaration, string value)
        {
            var queryValues = new Dictionary<string, object> { { "Value", value } }; // narrow set of queryValues
            var declarationTypeRow = LookupHelpers.GetRowByQuery(_declarationTypeLookupTableID, queryValues, null, null);
            
            // A null row means no row had this exact Value; the declaration's type is then left as
            // it was.
            if (declarationTypeRow == null)
                return false;

            // Index is compared as text. For example, a row with Index 1 gives NoChange, while
            // Index 3 falls to default and reports failure without touching the declaration.
            switch (declarationTypeRow["Index"].ToString())
            {
                case "0":
                    declaration.DeclarationType = PR3DeclarationType.NewInformation;
                    break;
                case "1":
                    declaration.DeclarationType = PR3DeclarationType.NoChange;
                    break;
                case "2":
                    declaration.DeclarationType = PR3DeclarationType.NothingToDeclare;
                    break;
                default:
                    return false; // not transformed
            }

            return true;
        }

        private void TransformComments(PR3Declaration declaration)
        {
            declaration.DeclarableComments = dataTracker.FirstValueForKeys("Comments", "Comments");
        }
     
        private void TransformDeclarationPeriodStartDate(PR3Declaration declaration)
        {
            declaration.ReportingPeriodStart = dataTracker.FirstDateTimeValueForKeys("DeclarationPeriodStartDate", "Start Date");
        }

        private void TransformDeclarationPeriodEndDate(PR3Declaration declaration)
        {
            // Three spellings are tried for the end date, one of them without the space before the
            // parenthesis.
            declaration.ReportingPeriodEnd = dataTracker.FirstDateTimeValueForKeys("DeclarationPeriodEndDate", "End (as of) Date", "End(as of) Date");
        }
    }
}
