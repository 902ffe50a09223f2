/*
 * Asks the questions of NewEntryWizardModel one page at a time (template, activity, time period with
 * the final report question, identification) and, on Finish, builds the entry through
 * DataObjectInitializer, stores it in the model's Results and opens it in an entry editor.
 */
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class NewEntryWizard : Window
    {
        /// <summary>
        /// Given by the caller, which reads the entry in Results from this same instance after
        /// Finish.
        /// </summary>
        private readonly NewEntryWizardModel _model;

        public NewEntryWizard(NewEntryWizardModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = _model;
        }

        private void Answer_Changed(object sender, RoutedEventArgs e)
        {
            UpdateNextButtons();
        }

        private void Page_Article_Enter(object sender, RoutedEventArgs e)
        {
            UpdateNextButtons();
        }

        private void Page_TimePeriod_Enter(object sender, RoutedEventArgs e)
        {
            // Only when the question is shown does UpdateNextButtons require IsFinalReport to be
            // answered.
            FinalReportComboBox.Visibility = _model.ShowFinalReportQuestion ? Visibility.Visible : Visibility.Collapsed;
            UpdateNextButtons();
        }

        private void ArticleTree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var item = e.NewValue as EntryWizardEntryItem;
            // Any node that is not an EntryWizardEntryItem clears the article, which disables Next
            // on the article and time period pages.
            _model.SelectedArticle = item == null ? null : item.ArticleInfo;
            UpdateNextButtons();
        }

        /// <summary>
        /// A page lets the user go on once its question is answered.
        /// </summary>
        private void UpdateNextButtons()
        {
            Page_Template.CanSelectNextPage = _model.SelectedTemplate != null;
            Page_Article.CanSelectNextPage = _model.SelectedArticle != null;
            // The time period page needs an article, a complete time period answer and, if it was
            // asked, a final report answer.
            Page_TimePeriod.CanSelectNextPage = _model.SelectedArticle != null && _model.SelectedTimePeriod != null && _model.SelectedTimePeriod.AnswerComplete
                && (!_model.ShowFinalReportQuestion || _model.IsFinalReport.HasValue);
        }

        private void WizardControl_Finish(object sender, RoutedEventArgs e)
        {
            PR3Entry entry = DataObjectInitializer.InitializeEntry(PluginManager.Current.GetPlugin(_model.SelectedTemplate.ID), _model.SelectedArticle.ID, false);
            entry.Created = _model.CreatedDate;
            entry.ObjectTitle = _model.IdentificationObjectTitle;
            entry.LocalID = _model.IdentificationLocalID;
            entry.Contributor = _model.IdentificationContributor;
            // An unanswered final report question is stored as false.
            entry.FinalReport = _model.IsFinalReport ?? false;

            var asOf = _model.SelectedTimePeriod as AsOfDateAnswer;
            var range = _model.SelectedTimePeriod as DateRangeAnswer;
            // An as-of answer gives the same date for start and end, and a range gives its own two
            // dates. Any other answer leaves both null.
            entry.ReportingPeriodStart = asOf != null ? asOf.AsOfDate : range != null ? range.StartDate : null;
            entry.ReportingPeriodEnd = asOf != null ? asOf.AsOfDate : range != null ? range.EndDate : null;

            _model.Results = entry;
            // The editor is owned by the wizard's Owner when there is one, else by the wizard.
            EditorWindowManager.OpenEntryWindow(Owner ?? this, entry, true, false);
        }
    }
}
