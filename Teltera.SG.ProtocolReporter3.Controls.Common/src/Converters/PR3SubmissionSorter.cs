/*
 * Orders PR3Submission objects by a list of sort descriptions, taken first to last, so later
 * descriptions only break ties. For each description it copies the direction into the inherited
 * SortDirection, matches the property name and calls the base helper for that property's type.
 * SortDescriptions must be set before any comparison, and every compared item must be a
 * PR3Submission.
 */
namespace Teltera.SG.ProtocolReporter3.Controls.Common.Converters
{
    using System;
    using System.Windows;
    using System.Collections;
    using System.ComponentModel;
    using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
    

    public class PR3SubmissionSorter : PR3SorterBase, IComparer
    {
        public PR3SubmissionSorter()
        {}

        #region IComparer Members

        /// <summary>
        /// Explicit implementation, so this Compare can only be called through an IComparer
        /// reference.
        /// </summary>
        int IComparer.Compare(object X, object Y)
        {
            return (SubmissionCompare(X, Y));
        }

        #endregion

        /// <summary>
        /// Example: descriptions [Status ascending, Created descending]. If both Status texts are
        /// equal, the first gives 0; Created then decides, with later dates first and missing dates
        /// last.
        /// </summary>
        private int SubmissionCompare(object X, object Y)
        {
            // Stays 0 when every named property ties or when no description names a property
            // handled below.
            int iRetval = 0;

            // A null SortDescriptions makes this foreach throw NullReferenceException; an empty
            // one gives 0.
            foreach (System.ComponentModel.SortDescription sd in SortDescriptions)
            {
                // Set before each helper call reads it. Afterwards the property keeps the
                // direction of the last description, so two sorts sharing one instance at once
                // would mix their directions.
                SortDirection = sd.Direction;
                // Property names not listed below are skipped and leave the result as it is.
                switch (sd.PropertyName)
                {
                    case "ObjectTitle":
                        {
                            // Once an earlier description has decided the order, every later case
                            // skips its work, though the loop still runs to the end.
                            if (iRetval == 0)
                            {
                                // An item that is not a PR3Submission throws InvalidCastException,
                                // and a null item throws when its property is read.
                                string str1 = ((PR3Submission)X).ObjectTitle;
                                string str2 = ((PR3Submission)Y).ObjectTitle;
                                iRetval = StringCompare(str1, str2);
                            }
                        }break;
                    case "APArticle":
                        {
                            if (iRetval == 0)
                            {
                                string str1 = ((PR3Submission)X).APArticle;
                                string str2 = ((PR3Submission)Y).APArticle;
                                iRetval = StringCompare(str1, str2);
                            }
                        } break;
                    case "Status":
                        {
                            if (iRetval == 0)
                            {
                                // Status is ordered alphabetically by the text GetDescription
                                // returns, using the string rules above.
                                string str1 = ((PR3Submission)X).Status.GetDescription();
                                string str2 = ((PR3Submission)Y).Status.GetDescription();
                                iRetval = StringCompare(str1, str2);
                            }
                        } break;
                    case "DataTemplateCode":
                        {
                            if (iRetval == 0)
                            {
                                string str1 = ((PR3Submission)X).DataTemplateCode;
                                string str2 = ((PR3Submission)Y).DataTemplateCode;
                                iRetval = StringCompare(str1, str2);
                            }
                        } break;
                    case "State":
                        {
                            if (iRetval == 0)
                            {
                                string str1 = ((PR3Submission)X).State;
                                string str2 = ((PR3Submission)Y).State;
                                iRetval = StringCompare(str1, str2);
                            }
                        } break;
                    case "Created":
                        {
                            if (iRetval == 0)
                            {
                                // Nullable dates; DateTimeCompare puts a missing date first when
                                // ascending and last when descending.
                                DateTime? date1 = ((PR3Submission)X).Created;
                                DateTime? date2 = ((PR3Submission)Y).Created;
                                iRetval = DateTimeCompare(date1, date2);
                            }
                        } break;
                    case "LastModified":
                        {
                            if (iRetval == 0)
                            {
                                DateTime? date1 = ((PR3Submission)X).LastModified;
                                DateTime? date2 = ((PR3Submission)Y).LastModified;
                                iRetval = DateTimeCompare(date1, date2);
                            }
                        } break;
                    case "SubmissionDate":
                        {
                            if (iRetval == 0)
                            {
                                DateTime? date1 = ((PR3Submission)X).SubmissionDate;
                                DateTime? date2 = ((PR3Submission)Y).SubmissionDate;
                                iRetval = DateTimeCompare(date1, date2);
                            }
                        } break;
                    case "InitialDeclarationNumber":
                        {
                            if (iRetval == 0)
                            {
                                // Nullable numbers; IntCompare handles a missing value as it does
                                // a missing date.
                                int? ind1 = ((PR3Submission)X).InitialDeclarationNumber;
                                int? ind2 = ((PR3Submission)Y).InitialDeclarationNumber;
                                iRetval = IntCompare(ind1, ind2);
                            }
                        } break;
                    case "EntryCount":
                        {
                            if (iRetval == 0)
                            {
                                int? val1 = ((PR3Submission)X).EntryCount;
                                int? val2 = ((PR3Submission)Y).EntryCount;
                                iRetval = IntCompare(val1, val2);
                            }
                        } break;

                }
            }
            
            // Negative puts X first and positive puts Y first, already adjusted for each
            // description's direction.
            return iRetval;
        }

    }
}
