/*
 * Lets the user overwrite the reporting period start, the reporting period end and the INFCIRC of
 * every declaration in the submission, with one shared value for each field. The nested model is
 * filled from the editor's selected declaration and period type, then bound as the data context.
 * Its three Set flags decide which fields the Update button copies onto each declaration. Cancel
 * closes without writing anything, while Update writes straight into the submission's declarations
 * and then closes.
 */
using System;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Dialog for Submission: Update all Declarations with one common value.
    /// </summary>
    public partial class SubmissionEditAllDeclarations : Window
    {
        private SubmissionEditAllDeclarationsModel _model;
        /// <summary>
        /// Holds the editor model whose submission's declarations are changed in place when Update
        /// is pressed.
        /// </summary>
        private SubmissionEditorModel _submissionModel;

        /// <summary>
        /// Initializes a new instance of the SubmissionEditAllDeclarations.
        /// </summary>
        /// <param name="model">SubmissionEditorModel</param>
        public SubmissionEditAllDeclarations(SubmissionEditorModel model)
        {
            InitializeComponent();

            _submissionModel = model;
            // The dialog model copies the selected declaration's values once, here, so later
            // changes to that declaration do not show up in the dialog.
            _model = new SubmissionEditAllDeclarationsModel(model);
            
            this.DataContext = _model;
        }

        /// <summary>
        /// Edit all Declarations with one common value.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event Args.</param>
        private void UpdateButton_Click(object sender, RoutedEventArgs e)
        {
            foreach (PR3Declaration d in _submissionModel.Submission.Declarations)
            {
                if (_model.SetReportingPeriodStart)
                {
                    d.ReportingPeriodStart = _model.ReportingPeriodStart;

                    // For an as-of-date period the end follows the start, so a start of D gives
                    // every declaration both a start and an end of D.
                    if (_model.ReportingPeriodType == SubmissionEditorConfiguration.ReportingPeriodType.AsOfDate)
                        d.ReportingPeriodEnd = _model.ReportingPeriodStart;
                }

                // Skipped for as-of-date periods even when its flag is on, so the end just copied
                // from the start is not overwritten by the separate end value.
                if (_model.SetReportingPeriodEnd && _model.ReportingPeriodType != SubmissionEditorConfiguration.ReportingPeriodType.AsOfDate)
                {
                    d.ReportingPeriodEnd = _model.ReportingPeriodEnd;
                }

                // Copies the text as it is, so an empty INFCIRC clears the field on every
                // declaration when this flag is on.
                if (_model.SetINFCIRC)
                    d.INFCIRC = _model.INFCIRC;
            }

            // The changes are already applied when the window closes, and no separate confirmation
            // step follows.
            Close();
        }

        /// <summary>
        /// Cancel editing all Declarations.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event Args.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region SubmissionEditAllDeclarationsModel

        /// <summary>
        /// Submission Edit All Declarations Model.
        /// </summary>
        private class SubmissionEditAllDeclarationsModel : PropertyChangeBase
        {
            private bool _setReportingPeriodStart;
            private bool _setReportingPeriodEnd;
            private bool _setInfcirc;

            /// <summary>
            /// Stays at the enum's default when the editor model has no period type, and this value
            /// decides whether the end follows the start.
            /// </summary>
            public SubmissionEditorConfiguration.ReportingPeriodType ReportingPeriodType { get; set; }

            public bool SetReportingPeriodStart
            {
                get
                {
                    return _setReportingPeriodStart;
                }
                set
                {
                    // Raises the change notification only when the value really changes, so
                    // setting the same value does not refresh the bindings.
                    bool changed = _setReportingPeriodStart != value;
                    _setReportingPeriodStart = value;
                    if (changed) OnPropertyChanged("SetReportingPeriodStart");
                }
            }

            public bool SetReportingPeriodEnd
            {
                get
                {
                    return _setReportingPeriodEnd;
                }
                set
                {
                    bool changed = _setReportingPeriodEnd != value;
                    _setReportingPeriodEnd = value;
                    if (changed) OnPropertyChanged("SetReportingPeriodEnd");
                }
            }

            public bool SetINFCIRC
            {
                get
                {
                    return _setInfcirc;
                }
                set
                {
                    bool changed = _setInfcirc != value;
                    _setInfcirc = value;
                    if (changed) OnPropertyChanged("SetINFCIRC");
                }
            }

            public DateTime? ReportingPeriodStart { get; set; }

            public DateTime? ReportingPeriodEnd { get; set; }

            public string INFCIRC { get; set; }

            /// <summary>
            /// Initializes a new instance of the SubmissionEditAllDeclarationsModel.
            /// </summary>
            /// <param name="model">SubmissionEditorModel</param>
            public SubmissionEditAllDeclarationsModel(SubmissionEditorModel model)
            {
                if (model.ReportingPeriodType.HasValue)
                    ReportingPeriodType = model.ReportingPeriodType.Value;

                // All three fields start out selected, so pressing Update at once copies the
                // filled-in values to every declaration.
                SetReportingPeriodStart = true;
                SetReportingPeriodEnd = true;
                SetINFCIRC = true;

                // With no selected declaration both dates are null and INFCIRC is empty, so Update
                // with the default flags clears these fields on all declarations.
                ReportingPeriodStart = model.SelectedDeclaration?.ReportingPeriodStart;
                ReportingPeriodEnd = model.SelectedDeclaration?.ReportingPeriodEnd;
                INFCIRC = model.SelectedDeclaration != null ? model.SelectedDeclaration.INFCIRC : string.Empty;
            }
        }

        #endregion
    }
}
