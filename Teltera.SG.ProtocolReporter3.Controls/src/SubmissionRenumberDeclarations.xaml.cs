using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Dialog for Submission: Renumber Declarations.
    /// </summary>
    public partial class SubmissionRenumberDeclarations : Window
    {
        private SubmissionRenumberDeclarationsModel _model;
        private SubmissionEditorModel _submissionModel;

        /// <summary>
        /// Initializes a new instance of the SubmissionRenumberDeclarations.
        /// </summary>
        /// <param name="model">SubmissionEditorModel</param>
        public SubmissionRenumberDeclarations(SubmissionEditorModel model)
        {
            InitializeComponent();

            _submissionModel = model;
            _model = new SubmissionRenumberDeclarationsModel(model);

            this.DataContext = _model;
        }

        /// <summary>
        /// Renumber Declarations.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event Args.</param>
        private void RenumberButton_Click(object sender, RoutedEventArgs e)
        {
            _submissionModel.SetNewInitialNumber(_model.StartingNumber);
            _submissionModel.RenumberDeclarationsCommand.Execute(_model.StartingNumber);

            Close();
        }

        /// <summary>
        /// Cancel renumbering Declarations.
        /// </summary>
        /// <param name="sender">Button.</param>
        /// <param name="e">Event Args.</param>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region SubmissionRenumberDeclarationsModel

        /// <summary>
        /// Submission Renumber Declarations Model.
        /// </summary>
        private class SubmissionRenumberDeclarationsModel : PropertyChangeBase
        {
            /// <summary>
            /// Gets or sets the starting number.
            /// </summary>
            public int? StartingNumber { get; set; }

            /// <summary>
            /// Initializes a new instance of the SubmissionRenumberDeclarationsModel.
            /// </summary>
            /// <param name="model">SubmissionEditorModel</param>
            public SubmissionRenumberDeclarationsModel(SubmissionEditorModel model)
            {
                StartingNumber = model.NewInitialNumber;
            }
        }

        #endregion
    }
}
