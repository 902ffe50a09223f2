/*
 * Shows a list of documents by title and lets each row open or save its attached file through
 * routed commands. Each row's template binds both commands itself, and the handlers expect the
 * command parameter to be that row's PR3Document, so this control keeps no selection state. These
 * commands are separate static instances from the single-document editor's, so the bindings of one
 * editor never answer the other's commands. Add shows a new document in a DocumentEditor dialog
 * and adds it to ItemsSource; each row's Remove drops its document. IsReadOnly disables both.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class DocumentListEditor : UserControl
    {
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register(nameof(IsReadOnly), typeof(bool), typeof(DocumentListEditor),
                new FrameworkPropertyMetadata(false));

        public IEnumerable<PR3Document> ItemsSource
        {
            get { return (IEnumerable<PR3Document>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// Defaults to null, which leaves the list empty; the template binds to it by element name,
        /// so assigning a new collection replaces the rows.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable<PR3Document>), typeof(DocumentListEditor),
                new PropertyMetadata(null));

        #region Help Topics

        public string HoverHelpTopic
        {
            get { return GetValue(HoverHelpTopicProperty) as string; }
            set { SetValue(HoverHelpTopicProperty, value); }
        }

        /// <summary>
        /// Both help topics are registered without metadata, so each defaults to null.
        /// </summary>
        public static readonly DependencyProperty HoverHelpTopicProperty =
            DependencyProperty.Register(nameof(HoverHelpTopic), typeof(string), typeof(DocumentListEditor));

        public string ClickHelpTopic
        {
            get { return GetValue(ClickHelpTopicProperty) as string; }
            set { SetValue(ClickHelpTopicProperty, value); }
        }

        public static readonly DependencyProperty ClickHelpTopicProperty =
            DependencyProperty.Register(nameof(ClickHelpTopic), typeof(string), typeof(DocumentListEditor));

        #endregion Help Topics

        #region Custom commands

        public static readonly RoutedCommand DocumentSaveCommand = new RoutedCommand();
        public static readonly RoutedCommand DocumentOpenCommand = new RoutedCommand();

        /// <summary>
        /// Each row's bindings sit on its own panel, so the first handler reached marks the event
        /// handled and the query goes no further; both commands are always enabled.
        /// </summary>
        private void CanExecuteDocumentSaveOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// A parameter that is not a PR3Document is passed on to the helper as null.
        /// </summary>
        private void ExecuteDocumentSave(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Extensions.AttachmentHelpers.SaveAttachment(Window.GetWindow(this), e.Parameter as PR3Document);
        }

        private void ExecuteDocumentOpen(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;

            Extensions.AttachmentHelpers.OpenAttachment(Window.GetWindow(this), e.Parameter as PR3Document);
        }

        #endregion Custom commands

        #region Add and remove

        /// <summary>
        /// Shows a new document in a DocumentEditor dialog and adds it on OK unless it is empty.
        /// </summary>
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            var documents = ItemsSource as ICollection<PR3Document>;
            if (documents == null)
                return;
            var document = new PR3Document();
            if (ReferenceListEditor.ShowEditorDialog(new DocumentEditor() { Value = document }, Window.GetWindow(this)))
                documents.Add(document);
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            var documents = ItemsSource as ICollection<PR3Document>;
            if (documents != null)
                documents.Remove(((FrameworkElement)sender).DataContext as PR3Document);
        }

        #endregion Add and remove


        #region Constructors

        public DocumentListEditor()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
