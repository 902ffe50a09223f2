/*
 * Holds one validation message with the field path it concerns and the submission, declaration and
 * entry IDs it belongs to, plus path matching and a field-by-field copy.
 */
using System;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    public class PR3ValidationResult
    {
        public String ObjectDisplayName { get; set; }
        public String InternalID { get; set; }
        public ValidationMessageType MessageType { get; set; }
        public String MessageText { get; set; }
        public String FieldPath { get; set; }
        public String FieldFriendlyName { get; set; }
        public object FieldIndex { get; set; }

        public String EntryID { get; set; }
        public String DeclarationID { get; set; }
        public String SubmissionID { get; set; }

        public long OriginalSortOrder { get; set; }

        public bool MatchesExactPath(string path)
        {
            // Ordinal, case-sensitive equality only, so child fields such as "A.B" never match
            // "A".
            return this.FieldPath == path;
        }

        public bool MatchesChildPath(string path)
        {
            // Appending "." keeps siblings apart: with path "A.B", "A.B" and "A.B.C" match but
            // "A.BC" does not; a null FieldPath with a non-null path throws here.
            return this.FieldPath == path || this.FieldPath.StartsWith(path + ".");
        }

        /// <summary>
        /// Entry filtering rewrites FieldPath and FieldFriendlyName on these copies, leaving the
        /// originals untouched; FieldIndex still refers to the same object.
        /// </summary>
        public PR3ValidationResult Copy()
        {
            return new PR3ValidationResult()
            {
                ObjectDisplayName = this.ObjectDisplayName,
                MessageText = this.MessageText,
                InternalID = this.InternalID,
                MessageType = this.MessageType,
                FieldPath = this.FieldPath,
                FieldFriendlyName = this.FieldFriendlyName,
                FieldIndex = this.FieldIndex,
                EntryID = this.EntryID,
                DeclarationID = this.DeclarationID,
                SubmissionID = this.SubmissionID,
                OriginalSortOrder = this.OriginalSortOrder,
            };
        }
    }
}
