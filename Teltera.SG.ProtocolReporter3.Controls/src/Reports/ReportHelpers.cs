/*
 * Shows a detail report for a selection of submission or entry headers, using two parallel paths
 * with the same shape. Each public entry point first checks that the headers share one data
 * template code and one state. If a check fails, it shows a warning and stops there. Only then
 * does it read the full records by internal ID through a reader over the current repository,
 * instantiate their subfields and open the report in a window. An InvalidOperationException thrown
 * while building or opening the report is shown as an error dialog; other exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
    public static class ReportHelpers
    {
        /// <summary>
        /// A template mismatch returns before the state is checked, so at most one warning appears
        /// per call. If the reader returns null, no report opens and no message is shown.
        /// </summary>
        public static void ShowDataManagerSubmissionReport(IEnumerable<PR3Submission> submissionHeaders)
        {
            if (!AllSubmisionsHaveTheSameDataTemplate(submissionHeaders)) { return; }
            if (!AllSubmisionsHaveTheSameState(submissionHeaders)) { return; }

            var fullSubmissions = RetrieveFullSubmissionsFromDatabase(submissionHeaders);
            if (fullSubmissions != null)
            {
                BuildSubmissionsReport(fullSubmissions);
            }
        }

        /// <summary>
        /// Exactly one distinct template code passes. Headers with codes A, A, B give two distinct
        /// codes, so the warning lists "A, B" and the method returns false. An empty selection
        /// gives zero, which also fails and shows the warning with an empty list.
        /// </summary>
        private static bool AllSubmisionsHaveTheSameDataTemplate(IEnumerable<PR3Submission> submissionHeaders)
        {
            var dataTemplates = submissionHeaders.Select(eh => eh.DataTemplateCode).Distinct();
            int count = dataTemplates.Count();

            if (count != 1) { ShowWarning(FormLabels.DetailReportTemplateWarning, dataTemplates); }
            return count == 1;
        }

        private static bool AllSubmisionsHaveTheSameState(IEnumerable<PR3Submission> entryHeaders)
        {
            var states = entryHeaders.Select(eh => eh.State).Distinct();
            int count = states.Count();

            if (count != 1) { ShowWarning(FormLabels.DetailReportStateWarning, states); }
            return count == 1;
        }

        /// <summary>
        /// The IDs are copied to an array inside the using block, so the reader receives them while
        /// it is still open. The reader is disposed before the result is returned.
        /// </summary>
        private static IEnumerable<PR3Submission> RetrieveFullSubmissionsFromDatabase(IEnumerable<PR3Submission> submissionHeaders)
        {
            var internalIDs = submissionHeaders.Select(eh => eh.InternalID);

            IEnumerable<PR3Submission> fullSubmissions = null;
            using (var submissionReader = new SubmissionReader(DataRepository.Current))
            {
                fullSubmissions = submissionReader.GetSubmissionById(internalIDs.ToArray());
            }
            return fullSubmissions;
        }

        /// <summary>
        /// Every submission gets its subfields instantiated before any report is built from the
        /// set.
        /// </summary>
        private static void BuildSubmissionsReport(IEnumerable<PR3Submission> fullSubmissions)
        {
            foreach (var submission in fullSubmissions)
            {
                DataObjectInitializer.InstantiateSubfields(submission);
            }

            try
            {
                // Submissions are sorted by initial declaration number before the report is built.
                // Entries are passed on in the order the reader returned them.
                WindowHelpers.ShowWindow(new ReportWindow(ReportBuilder.CreateSubmissionDetailsReport(fullSubmissions.OrderBy(s => s.InitialDeclarationNumber), false)));
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, FormLabels.DetailReport, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Repeats the submission path for entries, with the same two checks in the same order and
        /// the same null handling.
        /// </summary>
        public static void ShowDataManagerEntryReport(IEnumerable<PR3Entry> entryHeaders)
        {
            if (!AllEntriesHaveTheSameDataTemplate(entryHeaders)) { return; }
            if (!AllEntriesHaveTheSameState(entryHeaders)) { return; }

            var fullEntries = RetrieveFullEntriesFromDatabase(entryHeaders);
            if (fullEntries != null)
            {
                BuildEntriesReport(fullEntries);
            }
        }

        private static bool AllEntriesHaveTheSameDataTemplate(IEnumerable<PR3Entry> entryHeaders)
        {
            var dataTemplates = entryHeaders.Select(eh => eh.DataTemplateCode).Distinct();
            int count = dataTemplates.Count();

            if (count != 1) { ShowWarning(FormLabels.DetailReportTemplateWarning, dataTemplates); }
            return count == 1;
        }

        private static bool AllEntriesHaveTheSameState(IEnumerable<PR3Entry> entryHeaders)
        {
            var states = entryHeaders.Select(eh => eh.State).Distinct();
            int count = states.Count();

            if (count != 1) { ShowWarning(FormLabels.DetailReportStateWarning, states); }
            return count == 1;
        }

        private static IEnumerable<PR3Entry> RetrieveFullEntriesFromDatabase(IEnumerable<PR3Entry> entryHeaders)
        {
            var internalIDs = entryHeaders.Select(eh => eh.InternalID);

            IEnumerable<PR3Entry> fullEntries = null;
            using (var entryReader = new EntryReader(DataRepository.Current))
            {
                fullEntries = entryReader.GetEntryById(internalIDs.ToArray());
            }
            return fullEntries;
        }

        private static void BuildEntriesReport(IEnumerable<PR3Entry> fullEntries)
        {
            foreach (var entry in fullEntries)
            {
                DataObjectInitializer.InstantiateSubfields(entry);
            }

            try
            {
                WindowHelpers.ShowWindow(new ReportWindow(ReportBuilder.CreateEntryDetailsReport(fullEntries)));
            }
            catch (InvalidOperationException ex)
            {
                MessageBox.Show(ex.Message, FormLabels.DetailReport, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The distinct values, joined with ", ", fill the first format argument of messageBase.
        /// The dialog title is the detail report label.
        /// </summary>
        private static void ShowWarning(string messageBase, IEnumerable<string> items)
        {
            MessageBox.Show(string.Format(messageBase, string.Join(", ", items.ToArray())),
                FormLabels.DetailReport, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
        }
    }
}
