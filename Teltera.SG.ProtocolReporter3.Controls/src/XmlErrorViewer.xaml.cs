using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Transfer;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for XmlErrorViewer.xaml
    /// </summary>
    public partial class XmlErrorViewer : Window
    {
        private static XmlErrorViewer _current;

        /// <summary>
        /// Shows a window with the Xml error message.
        /// </summary>
        /// <param name="parent">The window that owns the dialog.</param>
        /// <param name="error">The XmlImportMessage to display.</param>
        public static void Show(Window parent, XmlImportMessage error)
        {
            // Close the current message, if there is one, so that dialog states are not confusing.
            if (_current != null)
            {
                _current.Close();
            }

            _current = new XmlErrorViewer(error);
            WindowHelpers.ShowDialog(_current, parent);
        }

        /// <summary>
        /// Called when this window is closed.
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            _current = null;
        }

        /// <summary>
        /// Initializes and shows the error viewer.
        /// </summary>
        internal XmlErrorViewer(XmlImportMessage error)
        {
            InitializeComponent();
            DataContext = error;
        }
    }
}
