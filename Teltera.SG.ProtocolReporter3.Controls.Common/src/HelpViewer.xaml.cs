/*
 * Shows help topics in one shared browser window. Initialize must be called first to store the
 * HelpCompiler. After that, Open asks it for a topic URL, navigates the shared HelpViewer there,
 * and either shows the window or brings it forward. The single instance lives in the static
 * _current field, which Open reuses and OnClosed clears, so closing the window lets the next Open
 * build a fresh one. Back, Forward and Print are routed commands whose handlers act on the
 * embedded Browser, and printing prefers a frame's document over the top-level page.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.Help;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Microsoft.Win32;
using mshtml;
using System;
using System.Windows;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    public partial class HelpViewer : Window
    {
        public static readonly RoutedCommand BackCommand = new RoutedCommand();
        public static readonly RoutedCommand ForwardCommand = new RoutedCommand();
        public static readonly RoutedCommand PrintCommand = new RoutedCommand();

        /// <summary>
        /// Set by Initialize; Open throws InvalidOperationException while this is still null.
        /// </summary>
        private static HelpCompiler _helpCompiler;
        /// <summary>
        /// The one viewer Open reuses, or null when none exists or after it has closed.
        /// </summary>
        private static HelpViewer _current;

        public static void Initialize(HelpCompiler helpCompiler)
        {
            _helpCompiler = helpCompiler;
        }

        public static void Open(Window callingWindow, string templateCode, string id, string anchor = null)
        {
            if (_helpCompiler == null)
            {
                throw new InvalidOperationException("Call Initialize before calling Open.");
            }

            // When WindowHelpers reports the caller as a dialog, the existing viewer is closed and
            // a new one is created rather than reused.
            if (_current != null && callingWindow != null && WindowHelpers.IsDialog(callingWindow))
            {
                _current.Close();
                _current = null;
            }

            var isNew = false;
            if (_current == null)
            {
                _current = new HelpViewer();
                isNew = true;
            }

            // A null, empty or whitespace URL skips navigation, so the window still opens or
            // activates on whatever page it already shows.
            var url = _helpCompiler.GetTopicUrl(templateCode, id, anchor);
            if (!String.IsNullOrWhiteSpace(url))
            {
                _current.Browser.Navigate(url);
            }

            if (isNew)
            {
                WindowHelpers.ShowWindow(_current);
            }
            else
            {
                // A reused window is restored from minimized before Activate so it actually
                // becomes visible.
                if (_current.WindowState == WindowState.Minimized)
                {
                    _current.WindowState = WindowState.Normal;
                }

                _current.Activate();
            }
        }

        public HelpViewer()
        {
            InitializeComponent();
        }

        #region Commands

        private void CanExecuteBack(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = Browser != null;
        }

        private void ExecuteBack(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (Browser != null && Browser.CanGoBack)
            {
                Browser.GoBack();
            }
        }

        private void CanExecuteForward(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = Browser != null;
        }

        private void ExecuteForward(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (Browser != null && Browser.CanGoForward)
            {
                Browser.GoForward();
            }
        }

        private void CanExecutePrint(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = Browser != null && Browser.Document is IHTMLDocument2;
        }

        private void ExecutePrint(object sender, ExecutedRoutedEventArgs e)
        {
            var doc = Browser.Document as IHTMLDocument2;

            try
            {
                // Tries to print the document of the frame at index 1, first through the frames
                // collection and then, if that yields nothing, through the parent window; idx is
                // reset because item takes it by reference.
                if (doc != null && doc.frames != null)
                {
                    object idx = 1;
                    var frameDoc = doc.frames.item(ref idx) as IHTMLDocument2;
                    if (frameDoc == null)
                    {
                        var window = doc.parentWindow;
                        if (window != null)
                        {
                            idx = 1;
                            var frameWindow = window.item(ref idx) as IHTMLWindow2;
                            if (frameWindow != null)
                            {
                                frameDoc = frameWindow.document;
                            }
                        }
                    }

                    if (frameDoc != null)
                    {
                        doc = frameDoc;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed frame lookup is only logged, and printing then falls back to the
                // top-level document.
                LoggingWrapper.Error("Failed executing print command on help document", ex);
            }

            if (doc != null)
            {
                // Passing true shows the print dialog instead of printing silently.
                doc.execCommand("Print", true, null);
            }

            e.Handled = true;
        }

        #endregion

        #region Overrides

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            // Clearing the static reference makes the next Open create a new window instead of
            // touching this closed one.
            _current = null;
        }

        #endregion
    }
}
