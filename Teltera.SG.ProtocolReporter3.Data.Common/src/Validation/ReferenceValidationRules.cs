using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public static class ReferenceValidationRules
    {
        /// <summary>
        /// Determines whether the specified PR3Reference is empty.
        /// </summary>
        /// <param name="reference">PR3Reference being validated.</param>
        public static bool IsEmpty(PR3Reference reference)
        {
            if (reference == null)
            {
                return true;
            }

            //NOTE: The ReferenceType, LocalDisplayIndex, Modifier properties are ignored here.  It is an internally used ID, and provides no clues as to whether the
            //      user actually entered any information.

            return ((string.IsNullOrWhiteSpace(reference.State))
                && (reference.Declaration == null)
                && (reference.Entry == null)
                && (string.IsNullOrWhiteSpace(reference.InternalID))
                && (string.IsNullOrWhiteSpace(reference.Notes)));
        }

        /// <summary>
        /// Executes rules against the specified PR3Reference parameter.
        /// </summary>
        /// <param name="reference">The PR3Reference to validate.</param>
        /// <param name="ctx">The validation context in which the condition(s) will be evaluated.</param>
        public static void ExecuteRuleSet(PR3Reference reference, ValidationContext ctx)
        {
            if (ctx.ContainingEntry != null && ctx.ContainingEntry.EntryType == PR3EntryType.NewInformation
                && reference.ReferenceType == PR3ReferenceType.Update)
            {
                ctx.AddResult("ReferenceType", ValidationMessageType.Error, ValidationMessages.NewInformationWithUpdateReference);
            }

            ctx.ValidateStringNotEmpty(reference.Notes, "Notes", ValidationMessageType.Info, ValidationMessages.ReferenceNoteIsBlank);

            if (!string.IsNullOrWhiteSpace(reference.InternalID))
            {
                if (ctx.DataReader != null)   //DataReader is not available in the Web Services environment
                {
                    ctx.ValidateConditionIsTrue(ctx.DataReader.ValidateReference(reference.InternalID), "SelectedEntry", ValidationMessageType.Warning,
                                                ValidationMessages.ReferenceInternalIDNotFound);
                }

                //check for duplicates in the same entry
                //  A duplicate is when there are two internal references on the same entry where the type is the same (Correction or Update) and the internal IDs match.
                //  Two correction references with different internal ids are NOT duplicates.  Two update references with the same id are duplicates.
                if (ctx.ContainingEntry != null && ctx.ContainingEntry.References != null)
                {
                    ctx.ValidateConditionIsTrue(
                        !ctx.ContainingEntry.References.Any(r => (r.ReferenceType == reference.ReferenceType) && (r.InternalID == reference.InternalID) && (r != reference)),
                        "SelectedEntry", ValidationMessageType.Error, string.Format(ValidationMessages.ReferenceDuplicate, reference.ToString()));
                }

                return;
            }

            ctx.ValidateStringNotEmpty(reference.State, "State", ValidationMessageType.Info, ValidationMessages.ReferenceStateIsBlank);
            ctx.ValidateConditionIsTrue(reference.Declaration.HasValue || reference.ReferenceType == PR3ReferenceType.Correction || reference.ReferenceType == PR3ReferenceType.Update,
                                        "Declaration", ValidationMessageType.Error, ValidationMessages.ReferenceDeclarationIsBlank);

            if (reference.ReferenceType == PR3ReferenceType.Update)
            {
                ctx.ValidateConditionIsTrue(reference.Entry.HasValue, "Entry", ValidationMessageType.Error, ValidationMessages.UpdateReferenceMustHaveAnEntryNumber);
            }
            else
            {
                ctx.ValidateConditionIsTrue(reference.Entry.HasValue, "Entry", ValidationMessageType.Warning, ValidationMessages.ReferenceEntryIsBlank);
            }


            //check for duplicates in the same entry
            //  A duplicate is when there are two external references on the same entry where the reference is identical.
            //  The reference is considered identical when all of the fields used to format the reference text are the same.
            if (ctx.ContainingEntry != null && ctx.ContainingEntry.References != null && (reference.Declaration.HasValue || reference.Entry.HasValue))
            {
                ctx.ValidateConditionIsTrue(
                    !ctx.ContainingEntry.References.Any(r => (r.ReferenceType == reference.ReferenceType) 
                                                             && r.DisplayState == reference.DisplayState
                                                             && r.DisplayDeclarationNumber == reference.DisplayDeclarationNumber
                                                             && r.DisplayEntryNumber == reference.DisplayEntryNumber && r != reference),
                    "SelectedEntry", ValidationMessageType.Error, string.Format(ValidationMessages.ReferenceDuplicate, reference.ToString()));
            }


            //checking the references on other entries in the same submission
            bool foundInSubmission = false;
            if (ctx.ContainingSubmission != null && reference.Entry.HasValue && (string.IsNullOrWhiteSpace(reference.State) || reference.State == ctx.ContainingSubmission.State) && reference.Declaration.HasValue)
            {
                PR3Declaration declBeingReferenced = ctx.ContainingSubmission.Declarations.Where(d => d.DeclarationNumber.HasValue
                                                                                                      && reference.Declaration.Value == d.DeclarationNumber.Value).FirstOrDefault();
                if (declBeingReferenced != null)
                {
                    foundInSubmission = true;
                    ctx.ValidateConditionIsTrue(declBeingReferenced.Entries.Any(e => (e.EntryNumber.HasValue && e.EntryNumber.Value == reference.Entry.Value && (e.InternalID != ctx.ContainingEntry.InternalID))),
                                                "Entry", ValidationMessageType.Error, ValidationMessages.ReferenceEntryInCurrentSubmissionNotFound);
                }
            }

            if (!foundInSubmission)
            {
                //this method would be in the "ExecuteReferencesRuleSet" method, but we need to know if the reference was found in teh current submission
                //  to assign a severity based on whether the user is trying to reference an entry in this submission.  The severity would be error instead
                //  of warning if this is the case.  We don't care if it is found in this submission or not though - just the int he lookups...
                if (reference.Declaration.HasValue && reference.Entry.HasValue && ctx.DataReader != null)
                {
                    bool? isValid = ctx.DataReader.ValidateReference(reference.State, reference.StateCode, reference.Declaration.Value, reference.Entry.Value);
                    ctx.ValidateConditionIsTrue(isValid, "Entry", ValidationMessageType.Warning,
                                                ValidationMessages.ReferenceExplicitNotFound);
                }
            }

            //a reference always needs a declaration number
            if (!reference.Declaration.HasValue)
            {
                if(reference.ReferenceType == PR3ReferenceType.Correction)
                {
                    ctx.AddResult("Declaration", ValidationMessageType.Error, ValidationMessages.CorrectionReferenceMustHaveADeclarationNumber);
                    return;
                }

                if (reference.ReferenceType == PR3ReferenceType.Update)
                {
                    ctx.AddResult("Declaration", ValidationMessageType.Error, ValidationMessages.UpdateReferenceMustHaveADeclarationNumber);
                }
            }
        }
    }
}
