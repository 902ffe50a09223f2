// Stand-in for Microsoft ReportViewer for Windows Forms (Microsoft.Reporting.WinForms.ReportViewer, not served for .NET):
// only the members the report window uses. It renders nothing: RefreshReport processes the LocalReport (subreport callbacks)
// and shows a plain summary of the report under a toolbar, then raises RenderingComplete.
using System;
using System.Windows.Forms;

namespace Microsoft.Reporting.WinForms
{
    public delegate void ReportErrorEventHandler(object sender, ReportErrorEventArgs e);
    public delegate void RenderingCompleteEventHandler(object sender, RenderingCompleteEventArgs e);

    public class ReportErrorEventArgs : EventArgs
    {
        public ReportErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

    public class RenderingCompleteEventArgs : EventArgs
    {
    }

    public class ReportViewer : UserControl
    {
        private readonly TextBox _page = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both };

        public ReportViewer()
        {
            // The toolbar the callers look up by name; its first child is the ToolStrip they add buttons to.
            var toolBar = new Panel { Name = "reportToolBar", Dock = DockStyle.Top, AutoSize = true };
            toolBar.Controls.Add(new ToolStrip());
            Controls.Add(_page);
            Controls.Add(toolBar);
            LocalReport = new LocalReport();
        }

        public LocalReport LocalReport { get; private set; }

        public event ReportErrorEventHandler ReportError;
        public event RenderingCompleteEventHandler RenderingComplete;

        public void RefreshReport()
        {
            try
            {
                _page.Text = LocalReport.Process();
            }
            catch (Exception ex)
            {
                _page.Text = ex.Message;
                if (ReportError != null)
                    ReportError(this, new ReportErrorEventArgs(ex));
            }

            if (RenderingComplete != null)
                RenderingComplete(this, new RenderingCompleteEventArgs());
        }
    }
}
