using System;
using System.Windows;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Asks whether to reset the edited lookup data of the selected list only or of all lists.
    /// ClearData stays Cancel when the dialog is closed otherwise.
    /// </summary>
    public partial class ClearLookupDataDialog : Window
    {
        public enum ClearDataResult
        {
            Cancel,
            ClearThis,
            ClearAll
        }

        public ClearDataResult ClearData { get; private set; }

        public ClearLookupDataDialog(string listName)
        {
            InitializeComponent();
            ClearData = ClearDataResult.Cancel;
            ClearThisButton.Content = String.Format("Reset '{0}'", listName);
        }

        private void ClearThisButton_Click(object sender, RoutedEventArgs e)
        {
            ClearData = ClearDataResult.ClearThis;
            Close();
        }

        private void ClearAllButton_Click(object sender, RoutedEventArgs e)
        {
            ClearData = ClearDataResult.ClearAll;
            Close();
        }
    }
}
