/*
 * Changes the status of selected entries or submissions in bulk and builds the confirmation dialog
 * shown for such a change. The change methods reload the selected items by InternalID and keep
 * only those whose template plugin is available. They then save the new status on those copies,
 * copy it onto the caller's matching objects, and report any template codes that were skipped. The
 * prompt returns whether the user confirmed. Its question, caption and columns depend on whether
 * the status value is a PR3EntryStatus or a PR3SubmissionStatus. CompleteStatusChange passes the
 * changed items on to the editor windows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    public static class BulkStatusChangeHelper
    {
        #region Methods

        /// <summary>
        /// The filter keeps an item only when PluginManager.Current reports its DataTemplateCode as
        /// available. Converting the result to an array means the later Any, Contains and Count
        /// calls reuse one check per item instead of re-running the query.
        /// </summary>
        public static PR3Entry[] FilterEntriesByAvailablePlugins(IEnumerable<PR3Entry> entries)
        {
            return entries.Where((PR3Entry e) => PluginManager.Current.IsPluginAvailable(e.DataTemplateCode)).ToArray();
        }

        public static PR3Submission[] FilterSubmissionsByAvailablePlugins(IEnumerable<PR3Submission> submissions)
        {
            return submissions.Where((PR3Submission s) => PluginManager.Current.IsPluginAvailable(s.DataTemplateCode)).ToArray();
        }

        /// <summary>
        /// Notifies the editor windows that these entries were updated.
        /// </summary>
        public static void CompleteStatusChange(IEnumerable<PR3Entry> entries)
        {
            EditorWindowManager.TriggerEntryUpdated(entries.ToArray());
        }

        /// <summary>
        /// Notifies the editor windows that these submissions were updated.
        /// </summary>
        public static void CompleteStatusChange(IEnumerable<PR3Submission> submissions)
        {
            EditorWindowManager.TriggerSubmissionUpdated(submissions.ToArray());
        }

        /// <returns>All affected entries or null if data source didn't return entries.</returns>
        public static IEnumerable<PR3Entry> ChangeEntryStatus(PR3EntryStatus status, IEnumerable items, out string message)
        {
            message = null;

            // items may hold mixed objects, and anything that is not a PR3Entry is ignored. These
            // caller-owned instances are touched only after the save succeeds.
            IEnumerable<PR3Entry> changeEntries = items.OfType<PR3Entry>();
            string[] selectedIDs = changeEntries.Select(ent => ent.InternalID).ToArray();

            // With no PR3Entry in items, the method returns null, leaves message null and never
            // opens the repository.
            if (!selectedIDs.Any()) return null;

            PR3Entry[] dbEntries;
            using (var reader = new EntryReader(DataRepository.Current))
            {
                // The freshly read database copies are the ones modified and saved, so the save
                // starts from the stored state plus the new status.
                dbEntries = reader.GetEntryById(selectedIDs).ToArray();
            }

            var affectedEntries = FilterEntriesByAvailablePlugins(dbEntries);

            foreach (PR3Entry entry in affectedEntries) 
                entry.Status = status;

            using (var unit = new UnitOfWork(DataRepository.Current))
            {
                unit.InjectSearchManager(SearchManager.Current);
                unit.SaveEntries(affectedEntries);
            }

            // The saved status is copied onto the caller's instances, matched by InternalID, so
            // they reflect the save without a reload. LastModified is set locally to the current
            // time.
            foreach (PR3Entry entry in changeEntries)
            {
                if (affectedEntries.Any(ent => ent.InternalID == entry.InternalID))
                {
                    entry.Status = status;
                    entry.LastModified = DateTime.Now;
                }
            }

            // Example: three items are selected and read back, and one has template code A with no
            // plugin. Two are saved, and the message names A once because Distinct drops repeats.
            // Contains finds the excluded items because affectedEntries holds the same instances
            // as dbEntries.
            if (dbEntries.Count() != affectedEntries.Count())
            {
                var pluginMissingList = dbEntries
                    .Where(e => !affectedEntries.Contains(e))
                    .Select(e => e.DataTemplateCode)
                    .Distinct();

                message = string.Format(FormLabels.BulkStatusChangePluginError, 
                    string.Join(", ", pluginMissingList.ToArray()));
            }

            // Returns the saved database copies, not the caller's objects. The result is empty
            // when the read found none of the IDs.
            return affectedEntries;
        }

        /// <returns>All affected submissions or null if data source didn't return submissions.</returns>
        public static IEnumerable<PR3Submission> ChangeSubmissionStatus(PR3SubmissionStatus status, IEnumerable items, out string message)
        {
            // Follows the same steps as ChangeEntryStatus, applied to PR3Submission through
            // SubmissionReader and SaveSubmissions.
            message = null;

            IEnumerable<PR3Submission> changeSubs = items.OfType<PR3Submission>();
            string[] selectedIDs = changeSubs.Select(sub => sub.InternalID).ToArray();

            if (!selectedIDs.Any()) return null;

            PR3Submission[] dbSubs;
            using (var reader = new SubmissionReader(DataRepository.Current))
            {
                dbSubs = reader.GetSubmissionById(selectedIDs).ToArray();
            }

            var affectedSubs = FilterSubmissionsByAvailablePlugins(dbSubs);

            foreach (PR3Submission sub in affectedSubs)
                sub.Status = status;

            using (var unit = new UnitOfWork(DataRepository.Current))
            {
                unit.InjectSearchManager(SearchManager.Current);
                unit.SaveSubmissions(affectedSubs);
            }

            foreach (PR3Submission sub in changeSubs)
            {
                if (affectedSubs.Any(s => s.InternalID == sub.InternalID))
                {
                    sub.Status = status;
                    sub.LastModified = DateTime.Now;
                }
            }

            if (dbSubs.Count() != affectedSubs.Count())
            {
                var pluginMissingList = dbSubs
                    .Where(e => !affectedSubs.Contains(e))
                    .Select(e => e.DataTemplateCode)
                    .Distinct();

                message = string.Format(FormLabels.BulkStatusChangePluginError,
                    string.Join(", ", pluginMissingList.ToArray()));
            }

            return affectedSubs;
        }

        public static bool PromptForBulkStatusChange<T>(this DependencyObject parentControl, Enum status, IEnumerable<T> items)
        {
            // Counting enumerates items here, and the dialog receives the same sequence, so a lazy
            // sequence is evaluated more than once.
            int itemsCount = items.Count();
            var dlg = new BulkStatusChangeConfirmationDialog(
                ConfirmationQuestion(status, itemsCount),
                ConfirmationCaption(status, itemsCount),
                items,
                ConfirmationColumns(status));
            // The dialog's owner is the window that hosts parentControl. Only an OK result returns
            // true, and any other result counts as declined.
            WindowHelpers.ShowDialog(dlg, Window.GetWindow(parentControl));

            return dlg.ChangeStatus == BulkStatusChangeConfirmationDialog.ChangeStatusResult.OK;
        }

        private static string ConfirmationQuestion(Enum status, int itemsCount)
        {
            var message = new System.Text.StringBuilder();

            string statusDescription;
            // Prefers the localized description of the enum value and falls back to
            // GetDescription.
            if (!status.TryGetLocalizedDescription(out statusDescription))
                statusDescription = status.GetDescription();

            // A count above one takes the plural prompt, so zero or one gets the singular. A
            // status of any other enum type leaves the question empty.
            if (status is PR3EntryStatus)
            {
                message.AppendLine(string.Format(
                    itemsCount > 1 ?
                        FormLabels.EntriesStatusChangePrompt :
                        FormLabels.EntryStatusChangePrompt,
                    statusDescription));
            }
            else if (status is PR3SubmissionStatus)
            {
                message.AppendLine(string.Format(
                    itemsCount > 1 ?
                        FormLabels.SubmissionsStatusChangePrompt :
                        FormLabels.SubmissionStatusChangePrompt,
                    statusDescription));
            }

            return message.ToString();
        }

        private static string ConfirmationCaption(Enum status, int itemsCount)
        {
            var caption = new System.Text.StringBuilder();
            // The plural label is used only when itemsCount is above one, and other enum types
            // give an empty caption. AppendLine ends the caption with a newline.
            if (status is PR3EntryStatus)
            {
                caption.AppendLine(itemsCount > 1 ? FormLabels.ChangeEntriesStatus : FormLabels.ChangeEntryStatus);
            }
            else if (status is PR3SubmissionStatus)
            {
                caption.AppendLine(itemsCount > 1 ? FormLabels.ChangeEntriesStatus : FormLabels.ChangeEntryStatus);
            }

            return caption.ToString();
        }

        private static List<DataGridColumn> ConfirmationColumns(Enum status)
        {
            var list = new List<DataGridColumn>();
            // Columns bind by property name to the items shown in the dialog. Entry statuses add
            // LocalID plus the submission, declaration and entry number columns, so submissions
            // get five columns and entries nine.
            list.Add(DataGridEx.CreateTextColumn(FormLabels.Title, "ObjectTitle"));

            if (status is PR3EntryStatus)
            {
                list.Add(DataGridEx.CreateTextColumn(FormLabels.LocalID, "LocalID"));
            }
            list.Add(DataGridEx.CreateTextColumn(FormLabels.APArticle, "APArticle"));
            list.Add(DataGridEx.CreateTextColumn(FormLabels.Template, "DataTemplateCode"));
            list.Add(DataGridEx.CreateTextColumn(FormLabels.State, "State"));
            list.Add(DataGridEx.CreateTextColumn(FormLabels.Status, "Status", new EnumDescriptionConverter()));
            if (status is PR3EntryStatus)
            {
                list.Add(DataGridEx.CreateTextColumn(FormLabels.Submission, "SubmissionTitle"));
                list.Add(DataGridEx.CreateTextColumn(FormLabels.DeclarationNo, "DeclarationNumber"));
                list.Add(DataGridEx.CreateTextColumn(FormLabels.EntryNo, "EntryNumber"));
            }

            return list;
        }

        #endregion
    }
}
