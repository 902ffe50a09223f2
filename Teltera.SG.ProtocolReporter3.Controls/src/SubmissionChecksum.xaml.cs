/*
 * Dialog that shows a submission checksum by binding to itself through DataContext, and that
 * closes with a true DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for SubmissionChecksum.xaml
    /// </summary>
    public partial class SubmissionChecksum : Window
    {
        #region Properties
        public String ChecksumValue { get; set; }
        #endregion

        #region Constructor
        public SubmissionChecksum(String checksum)
        {
            InitializeComponent();
            ChecksumValue = checksum;

            DataContext = this;
        }

        #endregion


        /// <summary>
        /// Setting DialogResult requires the window to have been opened with ShowDialog.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        { 
            DialogResult = true;
            Close();
        }
    }
}
