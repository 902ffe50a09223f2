using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System;
using System.Globalization;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Import
{
    public abstract class LegacyTransformBase
    {
        /// <summary>
        /// This method is called by the primary transform to pull each entry's data together into a PR3Submission
        /// </summary>
        /// <param name="submissionArticle"></param>
        /// <returns></returns>
        public abstract PR3Submission InitializeSubmission(string submissionArticle);

        /// <summary>
        /// This method is called by the primary transform to transform a legacy declaration into a PR3Declaration
        /// </summary>
        /// <param name="submission"></param>
        /// <param name="legacyDeclaration"></param>
        /// <param name="entryStatus"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public abstract PR3Declaration TransformLegacyDeclaration(PR3Submission submission, LegacyDeclaration legacyDeclaration,
                                                                        PR3EntryStatus entryStatus, CultureInfo culture);

        /// <summary>
        /// Transform a Legacy Submission into a PR3Submission.  This is called by child classes.
        /// </summary>
        /// <param name="legacySubmission"></param>
        /// <param name="submissionStatus"></param>
        /// <param name="entryStatus"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public PR3Submission TransformLegacySubmission(LegacySubmission legacySubmission, PR3SubmissionStatus submissionStatus,
                                                                     PR3EntryStatus entryStatus, CultureInfo culture)
        {
            if (legacySubmission == null)
            {
                return null;
            }

            PR3Submission submission = InitializeSubmission(legacySubmission.APArticle);
            if (submission == null)
            {
                return null;
            }

            if (legacySubmission.Declarations != null && legacySubmission.Declarations.Any())
            {
                if (submission.Declarations != null)
                {
                    foreach (LegacyDeclaration legacyDeclaration in legacySubmission.Declarations)
                    {
                        PR3Declaration declaration = TransformLegacyDeclaration(submission, legacyDeclaration, entryStatus, culture);
                        submission.Declarations.Add(declaration);
                    }
                }

                // set some highest level values
                submission.SubmissionDate =
                    (from d in legacySubmission.Declarations
                     select GetDeclarationDate(d) into d
                     orderby d descending
                     select d).FirstOrDefault();
                if (submission.Declarations != null && submission.Declarations.Any())
                    submission.InitialDeclarationNumber = submission.Declarations.Min(d => d.DeclarationNumber);
            }
            submission.Status = submissionStatus;

            // make sure the objects have a reference to the parent link
            submission.RefreshChildObjectData();

            return submission;
        }

        /// <summary>
        /// attempts to get the declaration date from the declaration data
        /// </summary>
        /// <param name="declaration"></param>
        /// <returns></returns>
        private DateTime? GetDeclarationDate(LegacyDeclaration declaration)
        {
            string d = (from t in declaration.DeclarationData
                        where t.Item1 == "Declaration Date" || t.Item1 == "DeclarationDate"
                        select t.Item2).FirstOrDefault<string>();
            DateTime dt;
            if (d != null && DateTime.TryParse(d, out dt))
            {
                return dt;
            }
            else
            {
                return null;
            }
        }
    }
}
