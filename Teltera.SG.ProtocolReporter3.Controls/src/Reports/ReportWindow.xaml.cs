/*
 * Shows a local RDLC report in a WPF window, driven entirely by the ReportConfig passed to the
 * constructor. The constructor builds one prompt per configured parameter and then runs a chain of
 * steps: load the subreports, load the main report, set the parameters, update the data sources,
 * attach the data and refresh. The chain stops at the first step that reports failure, and the
 * collected messages are shown in place of the viewer. The Apply button reruns only the parameter
 * and data steps against the already loaded definitions. Event handlers supply subreport data on
 * demand and adjust the WinForms toolbar after each render.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Reports;
using Microsoft.Reporting.WinForms;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls.Reports
{
	public partial class ReportWindow : Window
	{
		private readonly ReportConfig _reportConfig;
		/// <summary>
		/// RenderingComplete can fire on every render, so this flag keeps the help button from
		/// being appended more than once.
		/// </summary>
		private bool _hasHelpButton;
		/// <summary>
		/// Set while CheckboxListParameter_SelectionChanged reassigns SelectedItemsOverride, so the
		/// selection events that reassignment raises return early instead of recursing.
		/// </summary>
		private bool _resettingCheckboxList;

		public ReportWindow(ReportConfig reportConfig)
		{
			// A null config throws before any UI is built, so no later method needs to check
			// _reportConfig for null.
			if (reportConfig == null)
				throw new ArgumentException("ReportConfig must be specified", "report");

			// InitializeComponent must run first because LoadParameters and LoadReport use the
			// named elements and Resources it creates.
			InitializeComponent();

			_reportConfig = reportConfig;
			LoadParameters();
			LoadReport();
		}

		/// <summary>
		/// Wraps each prompt in a ContentControl whose Content is the template resource for its
		/// type, and sets the prompt as the DataContext so the template's bindings read and write
		/// that prompt.
		/// </summary>
		private void LoadParameters()
		{
			bool hasAnyParameters = false;
			if (_reportConfig.Parameters != null)
			{
				var panel = ParameterWrapPanel;
				panel.Children.Clear();

				foreach (var p in _reportConfig.Parameters)
				{
					FrameworkElement element = null;
					switch (p.Type)
					{
						case ReportParameterPrompt.ParameterType.TextBox:
							element = new ContentControl {Content = Resources["TextBoxParameter"]};
							break;

						case ReportParameterPrompt.ParameterType.ComboBox:
							element = new ContentControl {Content = Resources["ComboBoxParameter"]};
							break;

						case ReportParameterPrompt.ParameterType.SelectBox:
							element = new ContentControl {Content = Resources["SelectBoxParameter"]};
							break;

						case ReportParameterPrompt.ParameterType.CheckboxList:
							element = new ContentControl {Content = Resources["CheckboxListParameter"]};
							break;

						case ReportParameterPrompt.ParameterType.Date:
							element = new ContentControl {Content = Resources["DateParameter"]};
							break;
					}

					// A prompt whose type matches none of the cases gets no control and does not
					// count toward showing the panel.
					if (element != null)
					{
						hasAnyParameters = true;
						element.DataContext = p;
						panel.Children.Add(element);
					}
				}
			}

			// With no usable prompts, the whole parameter area collapses rather than showing an
			// empty panel.
			ParameterPanel.Visibility = hasAnyParameters ? Visibility.Visible : Visibility.Collapsed;
		}

		private void ReportFailed(string failure)
		{
			FailureText.Text = failure;
			ReportViewerHost.Visibility = Visibility.Collapsed;
			ReportFailedLoadText.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Reverses what ReportFailed hides, so a successful Apply after a failed one brings the
		/// viewer back.
		/// </summary>
		private void ReportRefresh()
		{
			ReportViewerControl.RefreshReport();
			ReportViewerHost.Visibility = Visibility.Visible;
			ReportFailedLoadText.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// A string is itself IEnumerable, so strings are excluded here to keep them single-valued.
		/// Any other collection becomes a multi-value parameter that keeps only its string
		/// elements; for example {"a", 5, null, "b"} yields ["a", "b"].
		/// </summary>
		private static ReportParameter CreateReportParameter(string key, object value)
		{
			var values = value as IEnumerable;
			if (values != null)
			{
				if (!(value is string))
					return new ReportParameter(key, values.Cast<object>().Select(x => x as string).Where(x => x != null).ToArray());
			}

			// A DateTime is sent in the round-trip "O" format, so no precision or kind information
			// is lost in the text.
			if (value is DateTime)
				return new ReportParameter(key, ((DateTime)value).ToString("O"));

			// A null value produces no parameter; the caller strips these nulls out.
			return value != null ? new ReportParameter(key, value.ToString()) : null;
		}

		/// <summary>
		/// Prompt values are added first, followed by the fixed parameters from the config.
		/// </summary>
		private IEnumerable<ReportParameter> GetSelectedParameterValues()
		{
			var parameters = new List<ReportParameter>();
			if (_reportConfig.Parameters != null)
			{
				foreach (var p in _reportConfig.Parameters)
				{
					var value = p.Value;
					parameters.Add(CreateReportParameter(p.Name, value));
				}
			}

			if (_reportConfig.FixedParameters != null)
			{
				foreach (var kv in _reportConfig.FixedParameters)
				{
					parameters.Add(CreateReportParameter(kv.Key, kv.Value));
				}
			}

			// Removes the nulls CreateReportParameter returns for null values, so a parameter with
			// no value is left out rather than sent.
			parameters.RemoveAll(p => p == null);

			return parameters;
		}

		private void ReportViewer_OnRenderingComplete(object sender, RenderingCompleteEventArgs e)
		{
			if (!(sender is ReportViewer))
				return;

			// Sets the window's F1 topic; the toolbar help button's click handler reads this topic
			// back when it runs.
			if (_reportConfig != null && !string.IsNullOrWhiteSpace(_reportConfig.HelpTopic))
			{
				HelpUI.SetF1HelpTopic(this, _reportConfig.HelpTopic);
				HelpUI.SetSupportsF1Help(this, true);
			}

			// Finds the viewer's toolbar by name, searching nested controls, and takes the first
			// match.
			var reportToolbar = ReportViewerControl.Controls.Find("reportToolBar", true)[0];
			if (reportToolbar != null)
			{
				// The export drop-down is a non-public field, so it is read through reflection.
				// When it holds exactly three entries, the first entry is removed; any other count
				// leaves the menu unchanged.
				var fieldInfo = reportToolbar.GetType().GetField("export", BindingFlags.Instance | BindingFlags.NonPublic);
				if (fieldInfo != null)
				{
					var exportButton = fieldInfo.GetValue(reportToolbar) as System.Windows.Forms.ToolStripDropDownButton;
					if (exportButton != null && exportButton.DropDownItems.Count == 3)
						exportButton.DropDownItems.RemoveAt(0);
				}

				// Help items go onto the toolbar's first child control, and only when that child
				// is a ToolStrip.
				var toolStrip = reportToolbar.Controls.Count > 0 ? reportToolbar.Controls[0] as System.Windows.Forms.ToolStrip : null;
				if (toolStrip != null && !_hasHelpButton)
				{
					toolStrip.Items.Add(new System.Windows.Forms.ToolStripSeparator());

					var appendHelpButton = new System.Windows.Forms.ToolStripButton
					{
						Name = "HelpButton",
						Text = FormLabels.Help,
						ToolTipText = FormLabels.Help,
						Image = HelpUI.GetHelpIcon()
					};
					appendHelpButton.Click += (o, args) =>
					{
						// The topic is resolved at click time, and the help viewer opens only if
						// the topic parses to a help identifier.
						var reportHelp = HelpUI.ParseRelativeHelpIdentifier(HelpUI.GetF1HelpTopic(this), this);
						if (reportHelp.HasValue)
							HelpViewer.Open(this, reportHelp.Value.TemplateCode, reportHelp.Value.TopicID, reportHelp.Value.Anchor);
					};

					toolStrip.Items.Add(appendHelpButton);

					_hasHelpButton = true;
				}
			}
		}

		/// <summary>
		/// Returns true on failure. Validation and SetParameters both run even when validation
		/// fails, so failures can collect both messages.
		/// </summary>
		private bool SetParameters(List<string> failures)
		{
			var hasFailed = false;

			string msg = null;
			try
			{
				msg = _reportConfig.ValidateParameters();
			}
			catch (Exception ex)
			{
				failures.Add(ReportResources.SetParameterFailed);
				LoggingWrapper.Error(String.Format("ValidateParameters failed on ReportConfig of type {0}", _reportConfig.GetType().FullName), ex);
				hasFailed = true;
			}

			// A non-null message from ValidateParameters counts as a validation failure and is
			// shown to the user as given.
			if (msg != null)
			{
				failures.Add(msg);
				hasFailed = true;
			}

			try
			{
				ReportViewerControl.LocalReport.SetParameters(GetSelectedParameterValues());
			}
			catch (LocalProcessingException ex)
			{
				failures.Add(ex.Message);
				LoggingWrapper.Error(String.Format("SetParameters failed on ReportConfig of type {0}", _reportConfig.GetType().FullName), ex);
				hasFailed = true;
			}

			return hasFailed;
		}

		/// <summary>
		/// Returns true on failure, turning any exception from the config into one generic message
		/// plus a log entry.
		/// </summary>
		private bool UpdateMainDataSources(List<string> failures)
		{
			var hasFailed = false;
			try
			{
				_reportConfig.UpdateMainDataSources();
			}
			catch (Exception ex)
			{
				failures.Add("Could not UpdateMainDataSources.");
				LoggingWrapper.Error(String.Format("UpdateMainDataSources failed on ReportConfig of type {0}", _reportConfig.GetType().FullName), ex);
				hasFailed = true;
			}

			return hasFailed;
		}

		/// <summary>
		/// Clearing before adding keeps repeated Apply clicks from piling up duplicate sources.
		/// When Data is null, the existing sources are left as they are.
		/// </summary>
		private void InitializeDataSources()
		{
			// Load data sets
			if (_reportConfig.Data != null && ReportViewerControl.LocalReport.DataSources != null)
			{
				// Clear existing first
				ReportViewerControl.LocalReport.DataSources.Clear();

				// Add updated list
				foreach (var data in _reportConfig.Data)
				{
					ReportViewerControl.LocalReport.DataSources.Add(
						new ReportDataSource(data.Name, data.Value));
				}
			}
		}

		private void LoadReport()
		{
			Title = _reportConfig.Title;

			// The handlers are attached before any definition is loaded or refreshed, so subreport
			// processing and errors from the first render are caught.
			ReportViewerControl.LocalReport.SubreportProcessing += LocalReport_SubreportProcessing;
			ReportViewerControl.LocalReport.ShowDetailedSubreportMessages = true;
			ReportViewerControl.LocalReport.DisplayName = _reportConfig.Title;

			ReportViewerControl.ReportError += ReportViewerControl_ReportError;
			// The report sandbox is given an unrestricted permission set.
			var permissions = new PermissionSet(PermissionState.Unrestricted);
			ReportViewerControl.LocalReport.SetBasePermissionsForSandboxAppDomain(permissions);

			ReportViewerControl.LocalReport.ShowDetailedSubreportMessages = true;
			ReportViewerControl.LocalReport.EnableExternalImages = true;
			ReportViewerControl.LocalReport.EnableHyperlinks = true;

			var hasFailed = false;
			var failures = new List<string>();

			// A null Subreports list or a null MainReport skips that step without recording a
			// failure.
			if (_reportConfig.Subreports != null)
				hasFailed = LoadSubReports(failures);
			if (!hasFailed && _reportConfig.MainReport != null)
				hasFailed = LoadMainReport(failures);

			if (!hasFailed)
				hasFailed = SetParameters(failures);
			if (!hasFailed)
				hasFailed = UpdateMainDataSources(failures);

			if (!hasFailed)
			{
				InitializeDataSources();
				ReportRefresh();
			}
			else
			{
				ReportFailed(String.Join(Environment.NewLine, failures.ToArray()));
			}
		}

		/// <summary>
		/// Returns true if any subreport fails, but keeps trying the rest so that every failure is
		/// listed. Blank names and names already loaded are skipped, and a name is recorded only
		/// after a successful load, so a failed name that appears again is tried again.
		/// </summary>
		private bool LoadSubReports(List<string> failures)
		{
			var hasFailed = false;

			var loadedSubreports = new List<string>();
			foreach (var subreport in _reportConfig.Subreports)
			{
				if (!loadedSubreports.Contains(subreport.Name) && !string.IsNullOrWhiteSpace(subreport.Name))
				{
					try
					{
						using (var stream = subreport.GetReportRdlc())
						{
							// A zero-length stream is turned into an IOException so it is reported
							// like a read error. A null stream is passed on to
							// LoadSubreportDefinition as is.
							if (stream != null && stream.Length == 0)
								throw new System.IO.IOException(String.Format("Stream for {0} was zero-length", subreport.Name));

							ReportViewerControl.LocalReport.LoadSubreportDefinition(subreport.Name, stream);
						}

						loadedSubreports.Add(subreport.Name);
					}
					catch (ArgumentNullException ex)
					{
						failures.Add(String.Format("Could not load subreport '{0}'", subreport.Name));
						LoggingWrapper.Error(String.Format("Error loading subreport '{0}' for report {1} ({2})", subreport, _reportConfig.Title, _reportConfig.MainReport), ex);
						hasFailed = true;
					}
					catch (System.IO.IOException ex)
					{
						failures.Add(String.Format("Could not load subreport '{0}'", subreport.Name));
						LoggingWrapper.Error(String.Format("Error loading subreport '{0}' for report {1} ({2})", subreport, _reportConfig.Title, _reportConfig.MainReport), ex);
						hasFailed = true;
					}
					catch (ObjectDisposedException ex)
					{
						failures.Add(String.Format("Could not load subreport '{0}'", subreport.Name));
						LoggingWrapper.Error(String.Format("Error loading subreport '{0}' for report {1} ({2})", subreport, _reportConfig.Title, _reportConfig.MainReport), ex);
						hasFailed = true;
					}
				}
			}

			return hasFailed;
		}

		/// <summary>
		/// Follows the same rules as LoadSubReports for one stream: a zero-length stream fails, and
		/// ArgumentNullException, IOException and ObjectDisposedException become one user message
		/// plus a log entry.
		/// </summary>
		private bool LoadMainReport(List<string> failures)
		{
			var hasFailed = false;
			try
			{
				using (var stream = _reportConfig.MainReport.GetReportRdlc())
				{
					if (stream != null && stream.Length == 0)
						throw new System.IO.IOException("Stream was zero-length");

					ReportViewerControl.LocalReport.LoadReportDefinition(stream);
				}
			}
			catch (ArgumentNullException ex)
			{
				failures.Add("Could not load main report.");
				LoggingWrapper.Error(String.Format("Error loading main report for {0} ({1})", _reportConfig.Title, _reportConfig.MainReport), ex);
				hasFailed = true;
			}
			catch (System.IO.IOException ex)
			{
				failures.Add("Could not load main report.");
				LoggingWrapper.Error(String.Format("Error loading main report for {0} ({1})", _reportConfig.Title, _reportConfig.MainReport), ex);
				hasFailed = true;
			}
			catch (ObjectDisposedException ex)
			{
				failures.Add("Could not load main report.");
				LoggingWrapper.Error(String.Format("Error loading main report for {0} ({1})", _reportConfig.Title, _reportConfig.MainReport), ex);
				hasFailed = true;
			}

			return hasFailed;
		}

		/// <summary>
		/// Viewer errors are only logged here; any message shown to the user comes from the viewer
		/// itself.
		/// </summary>
		private void ReportViewerControl_ReportError(object sender, ReportErrorEventArgs e)
		{
			LoggingWrapper.Error("Report error", e.Exception);
		}

		/// <summary>
		/// Flattens the subreport's parameters into a dictionary for the config. A single-valued
		/// parameter maps to its first value or null, and a multi-valued one maps to its whole
		/// Values list; for example a single "Region" with values ["N"] becomes "N". A later
		/// parameter with the same name overwrites an earlier one.
		/// </summary>
		private void LocalReport_SubreportProcessing(object sender, SubreportProcessingEventArgs e)
		{
			var parameters = new Dictionary<string, object>();
			if (e.Parameters != null)
			{
				foreach (var p in e.Parameters)
				{
					parameters[p.Name] = !p.MultiValue
						? (object)(p.Values != null ? p.Values.FirstOrDefault() : null)
						: p.Values;
				}
			}

			if (_reportConfig == null)
				return;

			IEnumerable<ReportData> dataSources = null;
			try
			{
				dataSources = _reportConfig.GetDataSourcesForSubreport(e.ReportPath, parameters);
			}
			catch (Exception ex)
			{
				LoggingWrapper.Error(String.Format("Could not perform subreport processing for {0} in ReportConfig of type {1}", e.ReportPath, _reportConfig.GetType().FullName), ex);
			}

			if (dataSources != null)
			{
				foreach (var data in dataSources)
				{
					e.DataSources.Add(
						new ReportDataSource(data.Name, data.Value));
				}
			}
		}

		/// <summary>
		/// Copies the selected options' values into the prompt's Value as a list, which
		/// GetSelectedParameterValues later turns into a multi-value parameter.
		/// </summary>
		private void CheckboxListParameter_SelectionChanged(object sender, Xceed.Wpf.Toolkit.Primitives.ItemSelectionChangedEventArgs e)
		{
			if (_resettingCheckboxList)
				return;

			var comboBox = sender as CheckComboBox;
			if (comboBox == null)
				return;

			var parameter = comboBox.DataContext as ReportParameterPrompt;
			if (parameter == null)
				return;

			// Assumes every selected item is a ReportParameterOption; the cast throws otherwise.
			var selectedValues = comboBox.SelectedItems.Cast<ReportParameterOption>().Select(o => o.Value);
			parameter.Value = selectedValues.ToList();

			// Unlike TextBoxes, DatePickers, etc., which are lazy-bound, this uses
			// CollectionView.Current, which occurs immediately. To get the control to
			// update visually in the combo box, we need to reset SelectedItemsOverride
			// manually. Because then it'll just start getting out of sync, we also
			// have to track our own state to prevent infinite loops.
			_resettingCheckboxList = true;
			var items = comboBox.SelectedItems;
			comboBox.SelectedItemsOverride = null;
			comboBox.SelectedItemsOverride = items;
			_resettingCheckboxList = false;
		}

		/// <summary>
		/// Restores the check box selection from the prompt's stored Value. Options are matched
		/// with IList.Contains, which compares using Equals. A Value that is not an IList leaves
		/// the selection untouched.
		/// </summary>
		private void CheckComboBox_Loaded(object sender, RoutedEventArgs e)
		{
			var comboBox = sender as CheckComboBox;
			if (comboBox == null)
				return;

			var parameter = comboBox.DataContext as ReportParameterPrompt;
			if (parameter == null)
				return;

			var values = parameter.Value as IList;
			if (values != null)
			{
				comboBox.SelectedItemsOverride = parameter.Options.Where(o => values.Contains(o.Value)).Select(o => o).ToList();
			}
		}

		/// <summary>
		/// Reruns only the parameter and data steps of LoadReport; the report and subreport
		/// definitions loaded at construction are kept.
		/// </summary>
		private void ApplyParametersButton_Click(object sender, RoutedEventArgs e)
		{
			var hasFailed = false;
			var failures = new List<string>();

			hasFailed = SetParameters(failures);
			if(!hasFailed)
				hasFailed = UpdateMainDataSources(failures);

			if (!hasFailed)
			{ 
				InitializeDataSources();

				// Refresh report
				ReportRefresh();
			}
			else
			{
				ReportFailed(String.Join(Environment.NewLine, failures.ToArray()));
			}
		}
	}
}
