/*
 * Shows the licence list as a dialog whose model loads the licences and becomes the DataContext,
 * so the list box and URL button bind to Licenses and Selected. Picking an item sets Selected, and
 * the link handler opens its Url in the browser. Each text change in the licence text box moves
 * focus back through the list, and Close ends the dialog with a true result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Diagnostics;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.SoftwareLicenses
{
    public partial class SoftwareLicenseViewer : Window
    {

        #region Models

        public class SoftwareLicenseViewerModel : PropertyChangeBase
        {
            public IEnumerable<SoftwareLicenseInfo> Licenses { get; set; }
            private SoftwareLicenseInfo _selected;
            public SoftwareLicenseInfo Selected
            {
                get { return _selected; }
                set
                {
                    // The value is always stored, but the change notice fires only when the
                    // reference differs, so re-selecting the same item raises nothing.
                    bool hasChanged = _selected != value;
                    _selected = value;
                    if (hasChanged)
                        OnPropertyChanged("Selected");
                }
            }
            public SoftwareLicenseViewerModel()
            {
                Licenses = SoftwareLicenseInfo.LoadSoftwareLicenseList();
            }
        }

        #endregion Models

        #region Fields

        private SoftwareLicenseViewerModel _model;

        #endregion Fields

        #region Constructor

        public SoftwareLicenseViewer()
        {
            InitializeComponent();
            _model = new SoftwareLicenseViewerModel();
            // Set after InitializeComponent, so the bindings declared in the markup resolve
            // against this model.
            this.DataContext = _model;
        }

        #endregion Constructor

        #region Event Handlers

        // Launch url
        private void LicenseUrlLink_Click(object sender, RoutedEventArgs e)
        {
            if (_model != null && _model.Selected != null && _model.Selected.Url != null)
            {
                if (_model.Selected.Url.ToLower().StartsWith("http://") || _model.Selected.Url.ToLower().StartsWith("https://"))
                {
                    Uri uriResult;
                    if (Uri.TryCreate(_model.Selected.Url, UriKind.Absolute, out uriResult))
                    {
                        // Only a well-formed absolute http or https address reaches this call; .NET
                        // opens it in the browser only through the shell.
                        Process.Start(new ProcessStartInfo(uriResult.ToString()) { UseShellExecute = true });
                    }
                }
            }
        }

        // When text changes move focus to next paragraph so we don't accidently change a license.
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox focusedElement = (sender as TextBox);
            if (focusedElement == null) return;
            focusedElement.ScrollToHome();
            // Focus goes to the list box first, then moves on to the next element from there.
            Keyboard.Focus(this.lboLicenseList);           
            UIElement keyboardFocusedElement = Keyboard.FocusedElement as UIElement;
            if (keyboardFocusedElement != null)
                keyboardFocusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, which returns true.
            this.DialogResult = true;
        }

        #endregion Event Handlers
    }
}
