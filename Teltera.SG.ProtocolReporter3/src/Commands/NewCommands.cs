/*
 * Two commands take a parameter struct holding a template plugin and an article, build a new
 * object through DataObjectInitializer, and open it in an editor window. Entry creation always
 * goes ahead. Submission creation first checks whether the plugin's configuration lists the
 * article as an update submission. If it does, the user is asked: Yes goes on, Cancel stops, and
 * No opens the prepare-update-entries wizard instead of creating anything.
 */
using System;
using System.Linq;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Controls.Properties;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;

namespace Teltera.SG.ProtocolReporter3.Commands
{
	public class CreateEntryCommand : System.Windows.Input.ICommand
	{
		public struct CreateCommandParameter
		{
			public Data.Common.Templates.DataTemplatePluginBase Plugin;
			public string Article;
		}

		private Window _opener = null;

		public CreateEntryCommand(Window opener)
		{
			this._opener = opener;
		}

		#region ICommand Members

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event System.EventHandler CanExecuteChanged;

		public void Execute(object parameter)
		{
			// The cast throws if parameter is null or of another type; CreateSubmissionCommand's
			// nested struct has the same fields but is a distinct type, so the two parameters
			// cannot be swapped.
			CreateCommandParameter c = (CreateCommandParameter)parameter;
			Data.Common.DataTypes.PR3Entry e = DataObjectInitializer.InitializeEntry(c.Plugin, c.Article, true);
            // The editor is opened with the window passed to the constructor as opener, while
            // submissions always use MainWindow.Current.
            EditorWindowManager.OpenEntryWindow(_opener, e, true, false);
		}

		#endregion
	}

	public class CreateSubmissionCommand : System.Windows.Input.ICommand
	{

		public struct CreateCommandParameter
		{
			public Data.Common.Templates.DataTemplatePluginBase Plugin;
			public string Article;
		}

        private Window _opener = null;

        private const string DONTSHOW_CREATEUPDATESUBMISSION = "PR3_CreateUpdateSubmission";

		public CreateSubmissionCommand(Window opener)
		{
            this._opener = opener;
		}

		#region ICommand Members

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public event System.EventHandler CanExecuteChanged;

		public void Execute(object parameter)
		{
			CreateCommandParameter c = (CreateCommandParameter)parameter;
            if (!CanCreateEmptySubmission(c.Plugin, c.Article))
				return;

		    CreateEmptySubmission(c.Plugin, c.Article);
		}

        private bool CanCreateEmptySubmission(Data.Common.Templates.DataTemplatePluginBase plugin, string submissionArticle)
	    {
            var mw = MainWindow.Current;
            // A null list counts as having no update submissions, so creation goes ahead without a
            // prompt.
            var updateSubmissionArticles = plugin.ComponentConfiguration.GetSubmissionsThatAreUpdates();
            //contains solve update submissions

	        if (updateSubmissionArticles != null && updateSubmissionArticles.Contains(submissionArticle)) //not empty
	        {
		        // Yes is the default button, so accepting the dialog with the default continues
		        // creation.
		        MessageBoxResult r = Xceed.Wpf.Toolkit.MessageBox.Show(
			        string.Format(Controls.FormLabels.CreateUpdateSubmissionWarning, submissionArticle),
			        string.Format(Controls.FormLabels.CreateUpdateSubmission, submissionArticle),
			        MessageBoxButton.YesNoCancel,
			        MessageBoxImage.Question,
			        MessageBoxResult.Yes,
			        MessageBoxStyleHelper.CreateSubmission());

		        if (r == MessageBoxResult.Cancel)
			        return false;
		        
				// No creates no submission; the wizard's model reports property changes to the
				// main window, and the wizard is shown with the main window as parent.
				if (r == MessageBoxResult.No)
		        {
			        var viewmodel = new PrepareUpdateEntriesWizardModel();
			        viewmodel.PropertyChanged += mw.PrepareUpdateEntriesModel_PropertyChanged;
			        var wiz = new Controls.PrepareUpdateEntriesWizard(viewmodel)
			        {
				        ShowInTaskbar = false, 
                        Icon = mw.Icon
			        };
			        WindowHelpers.ShowDialog(wiz, mw);
					return false;
		        }


	        }

	        // Reached for articles not in the update list and when the user answers Yes.
	        return true;
	    }
        private void CreateEmptySubmission(Data.Common.Templates.DataTemplatePluginBase plugin, string submissionArticle)
        {
            PR3Submission s = DataObjectInitializer.InitializeSubmission(plugin, submissionArticle, true);
            EditorWindowManager.OpenSubmissionWindow(MainWindow.Current, s, true, false);
        }
		#endregion
	}

}
