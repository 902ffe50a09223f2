using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Templates
{
    /// <summary>
    /// Represents a template specific validator for entries, declarations and submissions
    /// </summary>
    public abstract class TemplateValidatorBase
    {
        /// <summary>
        /// Validates the given entry
        /// </summary>
        /// <param name="entry">the entry to validate</param>
        /// <param name="ctx">the validation context</param>
        public virtual void ValidateEntry(PR3Entry entry, ValidationContext ctx)
        {
        }
        /// <summary>
        /// Validates the given declaration
        /// </summary>
        /// <param name="declaration">the declaration to validate</param>
        /// <param name="ctx">the validation context</param>
        public virtual void ValidateDeclaration(PR3Declaration declaration, ValidationContext ctx)
        {
        }
        /// <summary>
        /// Validates the given submission
        /// </summary>
        /// <param name="submission">the submission to validate</param>
        /// <param name="ctx">the validation context</param>
        public virtual void ValidateSubmission(PR3Submission submission, ValidationContext ctx)
        {
        }
    }
}
