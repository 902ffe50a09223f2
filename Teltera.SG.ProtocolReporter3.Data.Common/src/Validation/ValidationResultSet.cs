using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Validation
{
    /// <summary>
    /// A set of PR3ValidationResults
    /// </summary>
    public class ValidationResultSet : List<PR3ValidationResult>
    {
        public ValidationResultSet() 
            : base()
        {
        }

        public ValidationResultSet(IEnumerable<PR3ValidationResult> items) 
            : base(items)
        {
        }

        static readonly Regex SubmissionValidationToEntryValidationPath = new Regex(@"^Declarations\.\[[^]]+\]\.Entries\.\[[^]]+\]\.");
        static readonly Regex SubmissionValidationToEntryFieldName = new Regex(@"^Declaration #[0-9]+, Entry #[0-9]+, ");

        /// <summary>
        /// For validations at the submission level, some messages are specific to declarations and entries.
        /// This function returns only those validations that are relevant to a certain submission.
        /// </summary>
        /// <param name="internalId"></param>
        /// <returns></returns>
        public ValidationResultSet GetResultsForSubmission(string internalId)
        {
            return new ValidationResultSet(this.Where(r => r.SubmissionID == internalId));
        }

        /// <summary>
        /// For validations at the submission level, some messages are specific to declarations and entries.
        /// This function returns only those validations that are relevant to a certain entry.
        /// </summary>
        /// <param name="internalId"></param>
        /// <returns></returns>
        public ValidationResultSet GetResultsForEntry(string internalId)
        {

            var entryResults = this.Where(r => r.EntryID == internalId).Select(r => r.Copy()).ToList();

            foreach (var result in entryResults)
            {
                // Change the validation name to be entry-based
                result.FieldPath = SubmissionValidationToEntryValidationPath.Replace(result.FieldPath, String.Empty);
                result.FieldFriendlyName = SubmissionValidationToEntryFieldName.Replace(result.FieldFriendlyName, String.Empty);
            }

            return new ValidationResultSet(entryResults);
        }
    }
}
