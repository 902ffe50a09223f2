using System;
using System.Collections.Generic;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Asks, for one entry about to be deleted, whether to delete it although the listed entries
    /// reference it, to keep it (skip it), or to cancel the whole deletion (also on closing).
    /// </summary>
    public partial class DeleteReferencedEntryConfirmationDialog : Window
    {
        public enum ConfirmationResult
        {
            Cancel,
            SkipReferencedEntry,
            DeleteReferencedEntry
        }

        public ConfirmationResult Confirmation { get; private set; }

        public DeleteReferencedEntryConfirmationDialog(PR3Entry entry, IEnumerable<ReferenceQueryResult> references)
        {
            InitializeComponent();
            Confirmation = ConfirmationResult.Cancel;
            MessageBlock.Text = String.Format("The entry '{0}' is referenced by the entries below. Delete it anyway, or keep it?",
                entry == null ? null : entry.ObjectTitle);
            ReferencesGrid.ItemsSource = references;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmation = ConfirmationResult.DeleteReferencedEntry;
            Close();
        }

        private void SkipButton_Click(object sender, RoutedEventArgs e)
        {
            Confirmation = ConfirmationResult.SkipReferencedEntry;
            Close();
        }
    }
}
