/*
 * Hosts the declaration data panel: the constructor makes a model, sets it as DataContext and
 * listens to its PropertyChanged so that category, search, update and delete changes steer the
 * grid's selection and focus. Tree selections are debounced by a shared timer before they reach
 * the model's SelectedCategory. Grid events and routed commands lead to bulk status or type
 * changes, export, opening in editors and deletion. Each worker's DoWork returns an object that
 * its WorkComplete handler casts back, and a null or mismatched result makes completion return
 * without any message. Entry deletion runs in order: confirmation, reference check, removal of
 * skipped entries, unit of work delete, then editor window notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Teltera.SG.ProtocolReporter3.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Storage;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using Teltera.SG.ProtocolReporter3.Models;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Teltera.SG.ProtocolReporter3
{
	/// <summary>
	/// Interaction logic for DataManager.xaml
	/// </summary>
	public partial class DataManager : UserControl
	{
		/// <summary>
		/// Created in the constructor and also used as DataContext, so the XAML search box binding
		/// writes SearchTerm into this instance.
		/// </summary>
		private DataManagerModel _model;	

		private TreeView _categoryTreeView;

		/// <summary>
		/// Holds the category most recently reported by the model; it is overwritten on every
		/// SelectedCategory change.
		/// </summary>
		private DataManagerCategory _lastCategory;

		/// <summary>
		/// Static, so there is one pending debounce timer shared by every DataManager instance;
		/// starting a new one always stops the previous one first.
		/// </summary>
		private static System.Windows.Threading.DispatcherTimer _timer;

		/// <summary>
		/// Both commands are bound in the XAML CommandBindings; for the status command, the
		/// parameter's type decides whether entries or submissions are changed.
		/// </summary>
		public static RoutedCommand SelectedStatusChangeCommand = new RoutedCommand();
		public static RoutedCommand ExportSelectedCommand = new RoutedCommand();

		/// <summary>
		/// Thresholds compared with &gt;=: opening 2 or more submissions, or 10 or more entries,
		/// asks the user for confirmation first.
		/// </summary>
		private const int WARN_ON_SUBMISSION_EDIT = 2;
		private const int WARN_ON_ENTRY_EDIT = 10;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataManager"/> class.
		/// </summary>
		public DataManager()
		{
			InitializeComponent();

			// The control is not in a window yet, so the main window (set before its content is
			// built) is the owner of the editors opened from the model's menus.
			_model = new DataManagerModel(MainWindow.Current);

			DataContext = _model;
			
			// Only the property names handled in ModelOnPropertyChanged have an effect; any other
			// notification is ignored.
			_model.PropertyChanged += ModelOnPropertyChanged;
		}

		/// <summary>
		/// Handles the <see cref="E:ModelOnPropertyChanged" /> event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
		private void ModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Dispatches on the raised property name string, so these literals must match exactly
			// what the model raises; a mismatch silently does nothing.
			switch (e.PropertyName)
			{
				case "SelectedCategory": OnSelectedCategoryChanged(); break;
				case "SearchResults": OnSearchResultsChanged(); break;
				// The focus flag is read from the sender, so this case expects the sender to be a
				// DataManagerModel.
				case "UpdatedData": OnUpdatedDataChanged((sender as DataManagerModel).IsFocusOnDeclarationDataGrid); break;
				case "DeletedData": OnDeletedDataChanged(); break;
				default: break;
			}
		}

		/// <summary>
		/// Handles the SelectedItemsChanged event of the dataGridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Teltera.SG.ProtocolReporter3.Controls.DeclarationDataSelectedEventArgs"/> instance containing the event data.</param>
		private void DataGridView_SelectedItemsChanged(object sender, Controls.DeclarationDataSelectedEventArgs e)
		{
			// ToArray takes a snapshot, so later changes to the grid's selection collection do not
			// alter the array the model holds.
			_model.SelectedDeclarationData = e.SelectedItems.ToArray();
		}

		/// <summary>
		/// Called when model's SelectedCategory changed
		/// </summary>
		private void OnSelectedCategoryChanged()
		{
			// A category switch clears grid filters on the next change, remembers the current
			// selection and drops grid focus; a search change below does the same but keeps
			// filters.
			DataGridView.ClearFiltersOnChange = true;
			DataGridView.RememberSelectedItems();
			DataGridView.FocusOnDeclarationDataGrid = false;
			_lastCategory = _model.SelectedCategory;
		}

		/// <summary>
		/// Called when model's SearchResults changed
		/// </summary>
		private void OnSearchResultsChanged()
		{
			DataGridView.RememberSelectedItems();
			DataGridView.FocusOnDeclarationDataGrid = false;
		}

		/// <summary>
		/// Called when Updated Data
		/// </summary>
		private void OnUpdatedDataChanged(bool isFocusOnDeclarationDataGrid)
		{
			// After an update, the updated items are reselected and focus follows the model's
			// flag; after a delete, the grid picks the item to select and always takes focus.
			DataGridView.UpdatedItemsToBeSelected(_model.UpdatedData);
			DataGridView.FocusOnDeclarationDataGrid = isFocusOnDeclarationDataGrid;
		}

		/// <summary>
		/// Called when model's DeletedData changed
		/// </summary>
		private void OnDeletedDataChanged()
		{
			DataGridView.ItemToBeSelectedAfterDelete(_model.DeletedData);
			DataGridView.FocusOnDeclarationDataGrid = true;
		}

		/// <summary>
		/// Handles the Loaded event of the TreeView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void TreeView_Loaded(object sender, EventArgs e)
		{
			// do this on any load event that occurs
			_categoryTreeView = sender as TreeView;
		}

		/// <summary>
		/// Sets the tree view item expanded.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <param name="value">if set to <c>true</c> [value].</param>
		private void SetTreeViewItemExpanded(TreeViewItem item, bool value)
		{
			// Returns quietly for a null item or one whose DataContext is not a category;
			// expansion is set on the bound category object, not on the TreeViewItem.
			if (item == null) return;

			DataManagerCategory cat = item.DataContext as DataManagerCategory;

			if (cat == null) return;

			cat.IsExpanded = value;
		}

		/// <summary>
		/// Stops the timer.
		/// </summary>
		private static void StopTimer()
		{
			// Stops and releases the timer so a pending tick never fires; calling it with no timer
			// does nothing.
			if (_timer != null)
			{
				_timer.Stop(); _timer = null;
			}
		}

		/// <summary>
		/// Handles the SelectedItemChanged event of the TreeView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="RoutedPropertyChangedEventArgs&lt;Object&gt;"/> instance containing the event data.</param>
		private void TreeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<Object> e)
		{			
			// Debounces tree selection: each change queues work on the dispatcher that replaces
			// any pending timer with a new 300 ms one, so only a selection left alone for 300 ms
			// reaches the model. Example: changes at 0, 100 and 250 ms stop the first two timers,
			// and one tick fires about 550 ms in.
			Application.Current.Dispatcher.BeginInvoke(
				new Action(() =>
				{
					StopTimer();

					_timer = new System.Windows.Threading.DispatcherTimer
					{
						Interval = new TimeSpan(0, 0, 0, 0, 300)
					};

					EventHandler timer_Tick = null;
					timer_Tick = (senderx, args) =>
					{
						// timer expired, stop it
						StopTimer();

						// The tree's SelectedItem is read when the timer fires, not from the event
						// args, so only the latest selection is applied; items that are not
						// categories are ignored.
						TreeView source = sender as TreeView;

						if (source != null)
						{
							DataManagerCategory parent = source.SelectedItem as DataManagerCategory;

							if (parent != null)
							{
								_model.SelectedCategory = parent;
							}
						}
					};

					_timer.Tick += timer_Tick;

					_timer.Start();
				})
			);
		}

		private void CanExecuteSelectStatusChangeCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Enabled only when the parameter is an entry or submission status (or an entry type) and
			// the grid has a selection; Handled stops further routing of the query.
			e.CanExecute = (e.Parameter is PR3EntryStatus || e.Parameter is PR3SubmissionStatus || e.Parameter is PR3EntryType) && DataGridView.SelectedItems.Count > 0;
			e.Handled = true;
		}

		/// <summary>
		/// Wired to both PreviewExecuted and Executed; marking a recognised parameter handled in
		/// the preview pass means the Executed pass does not run it a second time.
		/// </summary>
		private void ExecuteSelectStatusChangeCommand(object sender, ExecutedRoutedEventArgs e)
		{
			if (e.Parameter is PR3EntryStatus)
			{
				e.Handled = true;

				// Only PR3Entry items in the selection are passed on, so submissions in a mixed
				// selection are ignored here, and the reverse holds in the branch below.
				EntryStatusChange(
					DataGridView.SelectedItems.OfType<PR3Entry>().ToList(),
					(PR3EntryStatus)e.Parameter
				);

			}
			else if (e.Parameter is PR3SubmissionStatus)
			{
				e.Handled = true;

				SubmissionStatusChange(
					DataGridView.SelectedItems.OfType<PR3Submission>().ToList(),
					(PR3SubmissionStatus)e.Parameter
				);
			}
			else if (e.Parameter is PR3EntryType)
			{
				e.Handled = true;

				EntryTypeChange(DataGridView.SelectedItems.OfType<PR3Entry>().ToList(), (PR3EntryType)e.Parameter);
			}
		}

		private void EntryStatusChange(IEnumerable<PR3Entry> entries, PR3EntryStatus status)
		{
			// Returns without any change when the bulk status prompt returns false.
			if (!this.PromptForBulkStatusChange(status, entries)) return;

			BulkEntryStatusWorkerParameter parameter = new BulkEntryStatusWorkerParameter
			{
				Status = status,
				Entries = entries
			};

			this.BulkEntryStatusWorker.StartBackgroundWorker(parameter);
		}

		/// <summary>
		/// Carries the items handled by a bulk status change and an optional message; a non-blank
		/// message is shown as a warning in place of the success notice.
		/// </summary>
		public class BulkStatusChangeResult<T> where T : IDeclarationData
		{
			public IEnumerable<T> Data { get; set; }
			public string Message { get; set; }
		}

		private object BulkEntryStatusWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
		{
			// The parameter is a struct, so the nullable "as" yields no value for null or any
			// other type, and the method then returns null.
			var p = parameter as BulkEntryStatusWorkerParameter?;

			if (p.HasValue)
			{
				string message = null;
				var data = BulkStatusChangeHelper.ChangeEntryStatus(p.Value.Status, p.Value.Entries, out message);

				return new BulkStatusChangeResult<PR3Entry>() { Data = data, Message = message };
			}

			return null;
		}

		private void BulkEntryStatusWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
		{
			// A null result or null Data ends completion without calling CompleteStatusChange and
			// without any message box.
			var r = result as BulkStatusChangeResult<PR3Entry>;

			if (r == null) return;

			var handled = r.Data;

			if (handled == null) return;

			BulkStatusChangeHelper.CompleteStatusChange(handled); // handles required view updates

			// IsNullOrWhiteSpace treats a whitespace-only message as no message, so the success
			// notice is shown.
			if (!string.IsNullOrWhiteSpace(r.Message))
			{
				// show a message afterwards
				MessageBox.Show(r.Message,
					FormLabels.BulkEntryStatusChange,
					MessageBoxButton.OK,
					MessageBoxImage.Warning
				);
			}
			else
			{
				// show a success message
				MessageBox.Show(FormLabels.BulkEntryStatusChange_Success,
					FormLabels.BulkEntryStatusChange,
					MessageBoxButton.OK,
					MessageBoxImage.Information
				);
			}
		}

		private void BulkEntryStatusWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
		{
			// Any exception from the status change is reported with its own message only.
			MessageBox.Show(ex.Message,
				FormLabels.BulkEntryStatusChange,
				MessageBoxButton.OK,
				MessageBoxImage.Error
			);
		}

		/// <summary>
		/// Mirrors EntryStatusChange for submissions: prompt first, then a background run with a
		/// struct parameter.
		/// </summary>
		private void SubmissionStatusChange(IEnumerable<PR3Submission> submissions, PR3SubmissionStatus status)
		{
			if (!this.PromptForBulkStatusChange(status, submissions)) return;

			BulkSubmissionStatusWorkerParameter parameter = new BulkSubmissionStatusWorkerParameter
			{
				Status = status,
				Submissions = submissions
			};

			this.BulkSubmissionStatusWorker.StartBackgroundWorker(parameter);
		}

		private object BulkSubmissionStatusWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
		{
			// Same nullable struct check as the entry status worker; any other input yields null.
			var p = parameter as BulkSubmissionStatusWorkerParameter?;

			if (p.HasValue)
			{
				string message = null;
				var data = BulkStatusChangeHelper.ChangeSubmissionStatus(p.Value.Status, p.Value.Submissions, out message);

				return new BulkStatusChangeResult<PR3Submission>() { Data = data, Message = message };
			}

			return null;
		}

		private void BulkSubmissionStatusWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
		{
			// Same completion rules as the entry status case: the view update runs before the
			// warning or success message.
			var r = result as BulkStatusChangeResult<PR3Submission>;

			if (r == null) return;

			var handled = r.Data;

			if (handled == null) return;

			BulkStatusChangeHelper.CompleteStatusChange(handled); // handles required view updates

			if (!string.IsNullOrWhiteSpace(r.Message))
			{
				// show a message afterwards
				MessageBox.Show(r.Message,
					FormLabels.BulkSubmissionStatusChange,
					MessageBoxButton.OK,
					MessageBoxImage.Warning
				);
			}
			else
			{
				// show a success message
				MessageBox.Show(FormLabels.BulkSubmissionStatusChange_Success,
					FormLabels.BulkSubmissionStatusChange,
					MessageBoxButton.OK,
					MessageBoxImage.Information
				);
			}
		}

		private void BulkSubmissionStatusWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
		{
			MessageBox.Show(ex.Message,
				FormLabels.BulkSubmissionStatusChange,
				MessageBoxButton.OK,
				MessageBoxImage.Error
			);
		}

		/// <summary>
		/// Handles the Click event of the SearchBtn control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
		private void SearchBtn_Click(object sender, RoutedEventArgs e)
		{
			// Moves logical focus within this control's focus scope to the search button before
			// the search runs.
			FocusManager.SetFocusedElement(FocusManager.GetFocusScope(this), (Button)sender);
			DoSearch();
		}

		/// <summary>
		/// Handles the TextCleared event of the SearchBox control.
		/// </summary>
		private void SearchBox_TextCleared()
		{
			// Clearing the box reruns the search; with an empty term that sets the results to
			// null.
			DoSearch();
		}

		/// <summary>
		/// Execute the search using the model search term
		/// </summary>
		private void DoSearch()
		{
			// A null, empty or whitespace term clears the results instead of searching.
			if (string.IsNullOrWhiteSpace(_model.SearchTerm))
			{
				_model.SearchResults = null;
			}
			else
			{
				var manager = SearchManager.Current;

				try
				{
					// Any exception from Search leaves the previous SearchResults as they were and
					// shows one generic error message.
					_model.SearchResults = manager.Search(_model.SearchTerm);
				}
				catch
				{
					// an error likely happened in regards to an invalid search term;
					// inform the user about the error
					MessageBox.Show(FormLabels.SearchError, FormLabels.Search, MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}
		}

		/// <summary>
		/// Splits the entries by whether an EntryEditor window is open for their InternalID.
		/// Example: 5 entries with 2 open windows gives 2 updates through those windows and 3
		/// through the background worker. Declining the editor window prompt returns early, so the
		/// entries without windows are not changed either.
		/// </summary>
		private void EntryTypeChange(IEnumerable<PR3Entry> entries, PR3EntryType entryType)
		{
			// only procceed if warned by user
			if (!this.PromptForBulkEntryTypeChange(entryType, entries)) return;

			// handle any active windows
			var windows = entries.Select(ent => EditorWindowManager.CheckForExistingWindow<EntryEditor>(ent.InternalID))
				.Where(win => win != null).ToList();

			if (windows.Any())
			{
				if (!BulkTypeChangeHelper.PromptForTriggeringEditorWindows()) return;

				// execute updates through the respective windows
				BulkTypeChangeHelper.ExecuteInWindowUpdates(entryType, windows);
			}

			// Open windows are looked up again after the in-window updates; entries with an open
			// editor are excluded from the background run.
			var items = entries.Where(ent => EditorWindowManager.CheckForExistingWindow<EntryEditor>(ent.InternalID) == null)
				.ToList();

			// handle non-active windows (bulk change in background thread if necessary)
			if (items.Any())
			{
				// When every entry had an open window, no worker starts and no success message is
				// shown.
				var parameter = new BulkEntryTypeParameter()
				{
					EntryType = entryType,
					Entries = items
				};

				this.BulkEntryTypeWorker.StartBackgroundWorker(parameter);
			}
		}

		/// <summary>
		/// Bulks the entry type change inline task.
		/// </summary>
		/// <param name="worker">The worker.</param>
		/// <param name="parameter">The parameter.</param>
		/// <returns>IEnumerable&lt;PR3Entry&gt;.</returns>
		private object BulkEntryTypeWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
		{
			// The parameter is a class, so a plain "as" cast works; null or another type yields a
			// null result, which completion ignores.
			var p = parameter as BulkEntryTypeParameter;

			return p != null ? BulkTypeChangeHelper.ExecuteDirectUpdates(p.EntryType, p.Entries) : null;
		}

		private void BulkEntryTypeWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
		{
			// The result must be an IEnumerable of PR3Entry; after CompleteTypeChange the success
			// message is shown unconditionally.
			var entries = result as IEnumerable<PR3Entry>;

			if (entries == null) return;

			BulkTypeChangeHelper.CompleteTypeChange(entries);

			MessageBox.Show(FormLabels.BulkEntryType_Success,
				FormLabels.BulkEntryTypeChange,
				MessageBoxButton.OK,
				MessageBoxImage.Information
			);
		}

		private void BulkEntryTypeWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
		{
			MessageBox.Show(ex.Message,
				FormLabels.BulkEntryTypeChange,
				MessageBoxButton.OK,
				MessageBoxImage.Error
			);
		}

		/// <summary>
		/// parameter for DoWork in bulk task for entry type change = BulkEntryTypeWorker
		/// </summary>
		private class BulkEntryTypeParameter
		{
			public PR3EntryType EntryType;
			public IEnumerable<PR3Entry> Entries;
		}

		private void CanExecuteExportSelectedCommand(object sender, CanExecuteRoutedEventArgs e)
		{
			// Requires a non-empty selection and no export wizard already open.
			e.CanExecute =
				DataGridView != null &&
				DataGridView.SelectedItems != null &&
				DataGridView.SelectedItems.Count > 0 &&
				!ExportTransferPackageWizard.IsOpen;

			// Every distinct template code across the selected entries and submissions must have
			// an available plugin. Example: entries with codes A, A, B and a submission with B
			// give {A, B}; if B has no plugin, export is disabled.
			if (e.CanExecute)
			{
				// if any entries are selected, then ensure all are exportable by plugins
				var code = DataGridView.SelectedItems.OfType<PR3Entry>().Select(en => en.DataTemplateCode).Distinct()
					.Union(DataGridView.SelectedItems.OfType<PR3Submission>().Select(s => s.DataTemplateCode).Distinct());

				e.CanExecute = !code.Any(t => !PluginManager.Current.IsPluginAvailable(t));
			}

			e.Handled = true;
		}

		private void ExecuteExportSelectedCommand(object sender, ExecutedRoutedEventArgs e)
		{
			// The first selected item's type decides what is exported, so in a mixed selection the
			// other type is left out; this indexing relies on CanExecute having required a
			// non-empty selection.
			if (DataGridView.SelectedItems[0] is PR3Entry)
			{
				ExportTransferPackageWizard.Open(DataGridView.SelectedItems.OfType<PR3Entry>());
			}
			else if (DataGridView.SelectedItems[0] is PR3Submission)
			{
				ExportTransferPackageWizard.Open(DataGridView.SelectedItems.OfType<PR3Submission>());
			}

			e.Handled = true;
		}

		/// <summary>
		/// The open item worker task that is triggered to load the acting items model in preparation for opening windows
		/// </summary>
		private object OpenItemWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
		{
			// Receives the sequence passed from OpenSelectedItems and enumerates it here; a null
			// or non-matching parameter yields null.
			var items = parameter as IEnumerable<IDeclarationData>;

			if (items == null) return null;

			var results = new OpenItemWorkerResult();
			
			// Both readers stay open for the whole loop and are disposed at its end, including
			// when an exception escapes.
			using (var submissionReader = new SubmissionReader(DataRepository.Current))
			{
				using (var entryReader = new EntryReader(DataRepository.Current))
				{
					foreach (var data in items)
					{
						if (data is PR3Entry)
						{
							var tempEntry = data as PR3Entry;

							// When the plugin manager is initialized and has no plugin for the
							// template, the code is recorded once instead of loading the item;
							// when it is not initialized, every item is loaded. Loaded items are
							// read again by InternalID, not taken from the grid.
							if (PluginManager.IsInitialized && PluginManager.Current.GetPlugin(tempEntry.DataTemplateCode) == null)
							{
								if (!results.MissingTemplates.Contains(tempEntry.DataTemplateCode))
								{
									results.MissingTemplates.Add(tempEntry.DataTemplateCode);
								}
							}
							else
							{
								results.Items.Add(entryReader.GetEntryById(tempEntry.InternalID));
							}

						}
						else if (data is PR3Submission)
						{
							var tempSubmission = data as PR3Submission;

							if (PluginManager.IsInitialized && PluginManager.Current.GetPlugin(tempSubmission.DataTemplateCode) == null)
							{
								if (!results.MissingTemplates.Contains(tempSubmission.DataTemplateCode))
								{
									results.MissingTemplates.Add(tempSubmission.DataTemplateCode);
								}
							}
							else
							{
								results.Items.Add(submissionReader.GetSubmissionById(tempSubmission.InternalID));
							}
						}

					}
				}
			}

			return results;
		}

		/// <summary>
		/// Items holds the reloaded data to open; MissingTemplates holds each template code without
		/// a plugin, with no duplicates.
		/// </summary>
		public class OpenItemWorkerResult
		{
			public List<IDeclarationData> Items = new List<IDeclarationData>();
			public List<string> MissingTemplates = new List<string>();
		}

		private void OpenItemWorker_WorkComplete(BackgroundWorkerWindowCover worker, object r)
		{
			var result = r as OpenItemWorkerResult;

			if (result == null) return;

			// Missing codes are joined as "A, B" into one warning, after which the loaded items
			// are still opened.
			if (result.MissingTemplates.Any())
			{
				// warn user about missing templates
				var tempString = string.Join(", ", result.MissingTemplates.ToArray());

				MessageBox.Show(string.Format(FormLabels.MissingTemplateWarning, tempString), FormLabels.OpenEntriesOrSubmissions, MessageBoxButton.OK, MessageBoxImage.Warning);
			}
			
			// Entries open before submissions, each through EditorWindowManager with this
			// control's window passed as the first argument.
			var td = result.Items.OfType<PR3Entry>();
			var ts = result.Items.OfType<PR3Submission>();

			// now load the windows
			foreach (var item in td)
			{
				EditorWindowManager.OpenEntryWindow(Window.GetWindow(this), item, false, false);
			}

			foreach (var item in ts)
			{
				EditorWindowManager.OpenSubmissionWindow(Window.GetWindow(this), item, false, false);
			}
		}

		private void OpenItemWorker_Error(BackgroundWorkerWindowCover worker, Exception ex)
		{
			MessageBox.Show(ex.Message, FormLabels.Edit, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		/// <summary>
		/// Opens the selected items.
		/// </summary>
		public void OpenSelectedItems()
		{
			if (DataGridView == null || DataGridView.SelectedItems == null) return;

			// The submission threshold is checked first and the entry threshold only when it is
			// not reached. Example: 1 submission and 12 entries asks about entries; 3 submissions
			// and 12 entries asks only about submissions.
			if (DataGridView.SelectedItems.OfType<PR3Submission>().Count() >= WARN_ON_SUBMISSION_EDIT)
			{
				if (!ConfirmToManySubmissionsEdit()) return;
			}
			else if (DataGridView.SelectedItems.OfType<PR3Entry>().Count() >= WARN_ON_ENTRY_EDIT)
			{
				if (!ConfirmToManyEntriesEdit()) return;
			}

			// Passes every selected IDeclarationData, not only the counted types; declining either
			// prompt returns before this call.
			OpenItemWorker.StartBackgroundWorker(DataGridView.SelectedItems.OfType<IDeclarationData>().ToList());
		}

		/// <summary>
		/// Confirms to many submissions edit.
		/// </summary>
		/// <returns><c>true</c> if the user confirmed the edit, <c>false</c> otherwise.</returns>
		private bool ConfirmToManySubmissionsEdit()
		{
			// The count is recomputed for the message; only an OK answer returns true, and OK is
			// the default button.
			return MessageBox.Show(string.Format(FormLabels.EditLargeNumberOfSubmissions, DataGridView.SelectedItems.OfType<PR3Submission>().Count()),
						FormLabels.EditSubmissions,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Question,
						MessageBoxResult.OK,
						MessageBoxStyleHelper.OkToEdit()) == MessageBoxResult.OK;
		}

		/// <summary>
		/// Confirms to many entries edit.
		/// </summary>
		/// <returns><c>true</c> if the user confirmed the edit, <c>false</c> otherwise.</returns>
		private bool ConfirmToManyEntriesEdit()
		{
			return MessageBox.Show(string.Format(FormLabels.EditLargeNumberOfEntries, DataGridView.SelectedItems.OfType<PR3Entry>().Count()),
						FormLabels.EditEntries,
						MessageBoxButton.OKCancel,
						MessageBoxImage.Question,
						MessageBoxResult.OK,
						MessageBoxStyleHelper.OkToEdit()) == MessageBoxResult.OK;
		}

		/// <summary>
		/// Opens the selected entry reports.
		/// </summary>
		public void OpenSelectedEntryReports()
		{
			// Both report methods only guard against a missing grid or selection and leave the
			// work to the grid.
			if (DataGridView != null && DataGridView.SelectedItems != null)
			{
				DataGridView.ExecuteEntryReportOnSelected();
			}
		}

		/// <summary>
		/// Opens the selected submission reports.
		/// </summary>
		public void OpenSelectedSubmissionReports()
		{
			if (DataGridView != null && DataGridView.SelectedItems != null)
			{
				DataGridView.ExecuteSubmissionReportOnSelected();
			}
		}

		/// <summary>
		/// Handles the OpenSelectedItems event of the dataGridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Teltera.SG.ProtocolReporter3.Controls.DeclarationDataSelectedEventArgs"/> instance containing the event data.</param>
		private void DataGridView_OpenSelectedItems(object sender, DeclarationDataSelectedEventArgs e)
		{
			OpenSelectedItems();
		}

		/// <summary>
		/// Returns false to cancel all deletion; otherwise skipEntries receives entries to keep.
		/// The dictionaries map each InternalID to its entry and its referencing results, and the
		/// count is the number of selected entries with at least one referrer. Example: 4 selected
		/// with 2 referenced shows the grouped message with 2 and 4.
		/// </summary>
		private bool DoSkipEntriesWithReferences(EntryReader reader, List<PR3Entry> entries, List<PR3Entry> skipEntries)
		{
			Dictionary<string, PR3Entry> targetingEntries = new Dictionary<string, PR3Entry>();
			Dictionary<string, IEnumerable<ReferenceQueryResult>> results = new Dictionary<string, IEnumerable<ReferenceQueryResult>>();

			foreach (var ent in entries)
			{
				targetingEntries[ent.InternalID] = ent;
				results[ent.InternalID] = reader.GetEntriesThatReference(ent.InternalID, ent.State, ent.StateCode, ent.DeclarationNumber, ent.EntryNumber);
			}

			var entryCount = results.Where(kvp => kvp.Value.Any()).Count();

			// With no referenced entries there is no prompt, and the caller deletes everything.
			if (entryCount == 0) return true;

			var answer = MessageBox.Show(GetMessage(entries.Count, entryCount),
				GetCaption(entries.Count),
				MessageBoxButton.YesNoCancel,
				MessageBoxImage.Question,
				MessageBoxResult.Yes,
				MessageBoxStyleHelper.DataManagerDeleteEntries(entries.Count)
			);

			// Cancel aborts; Yes returns true with an empty skip list, deleting referenced entries
			// too; No asks once per referenced entry below.
			if (answer == MessageBoxResult.Cancel) // cancel deletion
			{
				return false;
			}
			else if (answer == MessageBoxResult.No)
			{
				// skip referenced entries
				foreach (var key in targetingEntries.Keys)
				{
					var result = results[key];
					var ent = targetingEntries[key];

					if (result.Any())
					{
						// Per entry, Cancel aborts the whole deletion, SkipReferencedEntry keeps
						// that entry, and any other answer leaves it to be deleted.
						var answer2 = PromptForDeletionReferencedEntry(ent, result);

						if (answer2 == DeleteReferencedEntryConfirmationDialog.ConfirmationResult.Cancel)
						{
							return false;
						}
						else if (answer2 == DeleteReferencedEntryConfirmationDialog.ConfirmationResult.SkipReferencedEntry)
						{
							skipEntries.Add(ent);
						}
					}
				}
			}

			return true;
		}

		private string GetCaption(int itemsCount)
		{
			StringBuilder sb = new StringBuilder();
			// More than one item selects the plural caption; AppendLine leaves a trailing line
			// break in the returned text.
			sb.AppendLine(itemsCount > 1 ? FormLabels.DeleteEntriesCaption : FormLabels.DeleteEntryCaption);
			return sb.ToString();
		}

		private string GetMessage(int itemsCount, int targetedEntries)
		{
			StringBuilder sb = new StringBuilder();

			// For several items the grouped message is formatted with the referenced count and
			// then the total; a single item uses a fixed message.
			sb.AppendLine(itemsCount > 1 ? string.Format(FormLabels.DeleteEntriesWithRef_GroupedMessage, targetedEntries, itemsCount) : FormLabels.DeleteEntryWithRef_GroupedMessage1);

			return sb.ToString();
		}

		private bool PromptForDeletionEntries(List<PR3Entry> entries)
		{
			return MessageBox.Show(string.Format(FormLabels.DeleteEntriesMessage, entries.Count), GetCaption(entries.Count),
				MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
		}

		private bool PromptForDeletionSubmissions(List<PR3Submission> submissions)
		{
			return MessageBox.Show(string.Format(FormLabels.DeleteSubmissionsMessage, submissions.Count), FormLabels.DeleteSubmissionsCaption,
				MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
		}

		private DeleteReferencedEntryConfirmationDialog.ConfirmationResult PromptForDeletionReferencedEntry(PR3Entry entry, IEnumerable<ReferenceQueryResult> references)
		{
			var dialog = new DeleteReferencedEntryConfirmationDialog(entry, references);
			WindowHelpers.ShowDialog(dialog, Window.GetWindow(this));
			return dialog.Confirmation;
		}

		/// <summary>
		/// Skip entries with references
		/// </summary>
		private IEnumerable<PR3Entry> SkipEntriesWithReferences(List<PR3Entry> entries)
		{
			// Returns null when the user cancelled and otherwise the entries to keep; the reader
			// is disposed before the result is examined.
			List<PR3Entry> skipEntries = new List<PR3Entry>();

			bool result = false;
			using (var reader = new EntryReader(DataRepository.Current))
			{
				result = DoSkipEntriesWithReferences(reader, entries, skipEntries);
			}

			if (!result)
			{
				return null;
			}

			return skipEntries;
		}

		/// <summary>
		/// Performs the deletion.
		/// </summary>
		/// 
		private void PerformDeletion(List<PR3Entry> entries)
		{
			// The search manager is injected into the unit of work before the delete; afterwards
			// each deleted id's remembered tab is cleared and editor windows are told which ids
			// went away.
			string[] ids = entries.Select(x => x.InternalID).ToArray();

			using (var unitOfWork = new UnitOfWork(DataRepository.Current))
			{
				unitOfWork.InjectSearchManager(SearchManager.Current);
				unitOfWork.DeleteEntries(ids);
			}

			// clear the remembered tab of each deleted entry
			foreach (string id in ids)
			{
				UIPersistence.SaveLastSelectedTab(id, null);
			}

			EditorWindowManager.TriggerEntryDeleted(ids);
		}

		/// <summary>
		/// Performs the deletion.
		/// </summary>
		private void PerformDeletion(List<PR3Submission> submissions)
		{
			// Same as the entry overload, but no remembered tabs are cleared for submissions.
			string[] ids = submissions.Select(x => x.InternalID).ToArray();

			using (var unitOfWork = new UnitOfWork(DataRepository.Current))
			{
				unitOfWork.InjectSearchManager(SearchManager.Current);
				unitOfWork.DeleteSubmissions(ids);
			}

			EditorWindowManager.TriggerSubmissionDeleted(ids);
		}

		/// <summary>
		/// Handles the DeleteSelectedItems event of the dataGridView control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="Teltera.SG.ProtocolReporter3.Controls.DeclarationDataSelectedEventArgs"/> instance containing the event data.</param>
		private void DataGridView_DeleteSelectedItems(object sender, DeclarationDataSelectedEventArgs e)
		{
			// IsEntry picks the branch, and only items of that branch's type are considered; an
			// empty list skips the confirmation prompt.
			if (DataGridView.IsEntry)
			{
				var entries = e.SelectedItems.Where(x => x is PR3Entry).Cast<PR3Entry>().ToList();

				if (entries.Any() && !PromptForDeletionEntries(entries)) return;

				var skipEntries = SkipEntriesWithReferences(entries);

				if (skipEntries == null) return;

				// Skipped entries are removed by List.Contains equality before the remaining ones
				// are deleted.
				entries.RemoveAll(ent => skipEntries.Contains(ent));

				PerformDeletion(entries);
				return;
			}
			else
			{
				// Submissions get a confirmation prompt but no reference check before deletion.
				var submissions = e.SelectedItems.Where(x => x is PR3Submission).Cast<PR3Submission>().ToList();

				if (submissions.Any() && !PromptForDeletionSubmissions(submissions)) return;

				PerformDeletion(submissions);
			}
		}

		private object DataUpdateWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
		{
			// Runs the model's data update as the worker's task; the null result has no
			// WorkComplete handler to receive it.
			_model.TriggerDataUpdate();

			return null;
		}

		public void TriggerDataUpdate()
		{
			this.DataUpdateWorker.StartBackgroundWorker();
		}

		public bool IsUpdating
		{
			get
			{
				// True only while the update worker exists and reports that it is working.
				return DataUpdateWorker != null && DataUpdateWorker.IsWorking;
			}
		}

		/// <summary>
		/// parameter for DoWork in bulk task for entry status change = BulkEntryStatusWorker
		/// </summary>
		private struct BulkEntryStatusWorkerParameter
		{
			/// <summary>
			/// A struct, which is why its DoWork handler casts with a nullable "as".
			/// </summary>
			public PR3EntryStatus Status;
			public IEnumerable<PR3Entry> Entries;
		}

		/// <summary>
		/// parameter for DoWork in bulk task for submission status change = BulkSubmissionStatusWorker
		/// </summary>
		private struct BulkSubmissionStatusWorkerParameter
		{
			public PR3SubmissionStatus Status;
			public IEnumerable<PR3Submission> Submissions;
		}
	}
}
