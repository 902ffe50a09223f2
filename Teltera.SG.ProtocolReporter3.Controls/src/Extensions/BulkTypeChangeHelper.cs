using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>
    /// This class handles all the high level processing for bulk entry type changes.
    /// </summary>
    public static class BulkTypeChangeHelper
    {
        #region Prompts

        /// <summary>
        /// Prompts the open windows.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        public static bool PromptForTriggeringEditorWindows()
        {
            return
                Xceed.Wpf.Toolkit.MessageBox.Show(FormLabels.BulkEntryType_SaveWarning, FormLabels.BulkEntryTypeChange,
                    MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.Yes;
        }

        /// <summary>
        /// Prompts for bulk entry type change.
        /// </summary>
        /// <param name="parentControl">The parent control.</param>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="items">The entries.</param>
        /// <returns>System.Boolean.</returns>
        public static bool PromptForBulkEntryTypeChange(this DependencyObject parentControl, PR3EntryType entryType, IEnumerable<PR3Entry> items)
        {
            int items_Count = items.Count();

            var confirmationDialog = new BulkEntryTypeChangeConfirmationDialog(
                 ConfirmationMessage(entryType, items_Count),
                 ConfirmationQuestion(entryType, items_Count),
                 ConfirmationCaption(items_Count), items, ConfirmationColumns());

            // Use the owner to center the dialog for better visibility.
            WindowHelpers.ShowDialog(confirmationDialog, Window.GetWindow(parentControl));

            return (confirmationDialog.ChangeType == BulkEntryTypeChangeConfirmationDialog.ChangeTypeResult.OK);
        }

        #endregion

        #region Execution Code

        /// <summary>
        /// Executes the in window updates.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="alreadyOpenWindows">The already open windows.</param>
        public static void ExecuteInWindowUpdates(PR3EntryType entryType, List<EntryEditor> alreadyOpenWindows)
        {
            // For open entry editors, we need to revert the changes without actually altering the database
            // because we've already done that. So like, if we have to revert to no change, the edits were
            // already accomplished as a part of the revert.
            foreach (EntryEditor ed in alreadyOpenWindows)
            {
                if (entryType == PR3EntryType.NoChange)
                {
                    ed.RevertToNoChange();
                }
                else if (entryType == PR3EntryType.Update)
                {
                    ed.ResetToUpdate();
                }
            }
        }

        /// <summary>
        /// Executes the direct updates.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="entries">The entries.</param>
        /// <returns>PR3Entry[].</returns>
        public static IEnumerable<PR3Entry> ExecuteDirectUpdates(PR3EntryType entryType, IEnumerable<PR3Entry> entries)
        {
            List<PR3Entry> updatedEntries = new List<PR3Entry>();
            using (var _entryReader = new EntryReader(DataRepository.Current))
            {
                updatedEntries.AddRange(_entryReader.GetEntryById((from ent in entries select ent.InternalID).ToArray()));
                if (entryType == PR3EntryType.NoChange)
                {
                    RevertToNoChange(_entryReader, updatedEntries);
                }
                else if (entryType == PR3EntryType.Update)
                {
                    RevertToUpdate(updatedEntries);
                }
            }

            using (var unitOfWork = new UnitOfWork(DataRepository.Current))
            {
                unitOfWork.InjectSearchManager(SearchManager.Current);
                unitOfWork.SaveEntries(updatedEntries.ToArray());
            }

            return updatedEntries;
        }

        /// <summary>
        /// Executes a direct update changes an update entry to a no change by loading the previous entry and copying all the data over.
        /// </summary>
        /// <param name="entryReader">The entry reader.</param>
        /// <param name="entries">The entries.</param>
        private static void RevertToNoChange(EntryReader entryReader, IEnumerable<PR3Entry> entries)
        {
            foreach (var entry in entries)
            {
                if (entry.PreviousEntry == null)
                {
                    entry.PreviousEntry = entryReader.GetEntryById(entry.PreviousEntryID);
                }

                if (entry.PreviousEntry != null)
                {
                    entry.EntryType = PR3EntryType.NoChange;
                    DataObjectInitializer.RevertUpdateEntryToNoChange(entry);
                }
            }
        }

        /// <summary>
        /// Executes the direct update changes a no change entry to a update.
        /// </summary>
        /// <param name="entries">The entries.</param>
        private static void RevertToUpdate(IEnumerable<PR3Entry> entries)
        {
            foreach (var entry in entries)
            {
                entry.EntryType = PR3EntryType.Update;
            }
        }

        /// <summary>
        /// Completes the type change.
        /// </summary>
        /// <param name="entries">The entries.</param>
        public static void CompleteTypeChange(IEnumerable<PR3Entry> entries)
        {
            EditorWindowManager.TriggerEntryUpdated(entries.ToArray());
        }
        #endregion

        #region Display Strings

        /// <summary>
        /// Gets the confirmation message.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="itemsCount">The items count.</param>
        /// <returns>System.String.</returns>
        private static string ConfirmationMessage(PR3EntryType entryType, int itemsCount)
        {
            StringBuilder sb = new StringBuilder();

            string sEntryType;
            if (!Teltera.SG.ProtocolReporter3.Controls.Common.Extensions.EnumEx.TryGetLocalizedDescription(entryType, out sEntryType))
                sEntryType = Teltera.SG.ProtocolReporter3.Data.Common.DataTypes.EnumEx.GetDescription(entryType);

            if (entryType == PR3EntryType.NoChange)
            {
                sb.AppendLine(string.Format(itemsCount > 1 ? FormLabels.BulkEntriesType_NoChangeWarning : FormLabels.BulkEntryType_NoChangeWarning));
            }
            else if (entryType == PR3EntryType.Update)
            {
                sb.AppendLine(string.Format(itemsCount > 1 ? FormLabels.BulkEntriesType_UpdateWarning : FormLabels.BulkEntryType_UpdateWarning));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Gets the confirmation question.
        /// </summary>
        /// <param name="entryType">Type of the entry.</param>
        /// <param name="itemsCount">The items count.</param>
        /// <returns>System.String.</returns>
        private static string ConfirmationQuestion(PR3EntryType entryType, int itemsCount)
        {
            StringBuilder sb = new StringBuilder();
            
            string sEntryType;
            if (!Teltera.SG.ProtocolReporter3.Controls.Common.Extensions.EnumEx.TryGetLocalizedDescription(entryType, out sEntryType))
                sEntryType = Teltera.SG.ProtocolReporter3.Data.Common.DataTypes.EnumEx.GetDescription(entryType);
            sb.AppendLine(string.Format(itemsCount > 1 ? FormLabels.EntriesTypeChangePrompt : FormLabels.EntryTypeChangePrompt, sEntryType));

            return sb.ToString();
        }

        /// <summary>
        /// Gets the confirmation caption.
        /// </summary>
        /// <param name="itemsCount">The items count.</param>
        /// <returns>System.String.</returns>
        private static string ConfirmationCaption(int itemsCount)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine(itemsCount > 1 ? FormLabels.ChangeEntriesType : FormLabels.ChangeEntryType);

            return sb.ToString();
        }

        /// <summary>
        /// Confirmations the columns.
        /// </summary>
        /// <returns>List&lt;DataGridColumn&gt;.</returns>
        private static List<DataGridColumn> ConfirmationColumns()
        {
            IValueConverter enumConverter = new EnumDescriptionConverter();

            List<DataGridColumn> confirmationColumns = new List<DataGridColumn>()
            {
                DataGridEx.CreateTextColumn(FormLabels.Title, "ObjectTitle"),
                DataGridEx.CreateTextColumn(FormLabels.LocalID, "LocalID"),
                DataGridEx.CreateTextColumn(FormLabels.APArticle, "APArticle"),
                DataGridEx.CreateTextColumn(FormLabels.Template, "DataTemplateCode"),
                DataGridEx.CreateTextColumn(FormLabels.State, "State"),
                DataGridEx.CreateTextColumn(FormLabels.Status, "Status", enumConverter)
            };

            return confirmationColumns;
        }
        #endregion
    }
}
