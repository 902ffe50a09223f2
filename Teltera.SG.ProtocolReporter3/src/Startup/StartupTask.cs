/*
 * Base class for one startup step. DoWork does the work and collects warnings through
 * QueueMessage, ShowMessages displays them, and FollowupUI is an optional hook for dialogs after
 * the work.
 */
using System.Collections.Generic;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Resources;
using Xceed.Wpf.Toolkit;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3.Startup
{
    internal abstract class StartupTask
    {
        public abstract string Caption { get; }

        public IEnumerable<string> Messages => _messages;

        public abstract void DoWork(StartupContext ctx);

        public virtual void ShowMessages(StartupContext ctx)
        {
            foreach (string message in Messages)
            {
                // Each message gets its own warning box owned by the splash screen; messages are
                // never merged.
                MessageBox.Show(ctx.SplashScreen, message,
                    FormLabels.ProtocolReporter3,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        public virtual void FollowupUI(StartupContext ctx)
        {
        }

        protected void QueueMessage(string message)
        {
            _messages.Add(message);
        }

        // Member variables
        private readonly List<string> _messages = new List<string>();
    }
}
