/*
 * Edits one document reference held in the base editor's Value, which must be a PR3Document, and
 * lets the user attach, open or save its file. A click runs the file picker and the blocked-type
 * check, then passes the path to the window-cover worker. When the worker completes, the
 * attachment ID and the file's name details are written back into the document. FileAttached and
 * IsBusy are raised through PropertyChanged so bindings follow them, and each change of Value
 * recomputes FileAttached from the stored attachment ID.
 */
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Helpers;
using Teltera.SG.ProtocolReporter3.Data.Common.Logging;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public partial class DocumentEditor : SubfieldEditorBase, INotifyPropertyChanged
    {
        #region Properties

        private bool _isBusy = false;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged; it is set true
        /// just before the worker starts and cleared when the worker completes.
        /// </summary>
        public override bool IsBusy
        {
            get => _isBusy;
            protected set
            {
                _isBusy = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsBusy)));
            }
        }

        private string _windowTitle = FormLabels.Document;
        public override string WindowTitle
        {
            get => _windowTitle;
        }

        #endregion Properties

        #region Constructors

        public DocumentEditor()
        {
            InitializeComponent();

            // Because of this subscription, FileAttached is recalculated whenever the base class
            // reports a new Value.
            ValuePropertyChanged += OnPR3DocumentChanged;
        }

        #endregion Constructors

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        #region Custom commands

        public static readonly RoutedCommand DocumentSaveCommand = new RoutedCommand();
        public static readonly RoutedCommand DocumentOpenCommand = new RoutedCommand();

        /// <summary>
        /// Open and save are always enabled; marking the event handled stops the query from routing
        /// further up the tree.
        /// </summary>
        private void CanExecuteDocumentSaveOpen(object sender, CanExecuteRoutedEventArgs e)
        {
            e.Handled = true;
            e.CanExecute = true;
        }

        /// <summary>
        /// The command parameter is cast with as, so anything that is not a PR3Document reaches the
        /// helper as null.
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

        #region DocumentAttachButton control logic

        private void OnPR3DocumentChanged(object d, DependencyPropertyChangedEventArgs e)
        {
            // A document counts as attached only when its AttachedDataID is non-blank; a null or
            // non-document Value clears the flag.
            if (Value != null && Value is PR3Document && !string.IsNullOrWhiteSpace(((PR3Document)Value).AttachedDataID))
            {
                FileAttached = true;
            }
            else
            {
                FileAttached = false;
            }
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(FileAttached)));

            // Makes WPF query CanExecute again so command-bound controls refresh for the new
            // document.
            CommandManager.InvalidateRequerySuggested();
        }

        public bool FileAttached { get; private set; }

        private void FileAttachButton_Click(object sender, RoutedEventArgs e)
        {
            string filename = WindowHelpers.ShowOpenFileSelector(null, string.Empty, null, true, null);
            // Null means the picker was cancelled.
            if (filename == null)
                return;

            if (!CanAttachFile(filename))
                return;

            // This runs before the upload and fills the title only when it is blank, so picking
            // C:\docs\report.pdf for an untitled document gives the title report.
            InitializeTitle(filename);

            IsBusy = true;
            AttachFileWorker.StartBackgroundWorker(filename);
        }

        private void InitializeTitle(string filename)
        {
            if (string.IsNullOrWhiteSpace(((PR3Document)Value).Title))
                ((PR3Document)Value).Title = Path.GetFileNameWithoutExtension(filename);
        }

        private bool CanAttachFile(string filename)
        {
            if (AttachmentValidation.IsFilenameBlocked(filename))
            {
                // Path.GetExtension keeps the leading dot, so for data.xyz the message shows .xyz.
                string message = string.Format(FormLabels.AttachingExecutableFile, Path.GetExtension(filename));
                Xceed.Wpf.Toolkit.MessageBox.Show(Window.GetWindow(this), message, FormLabels.Attachment, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            return true;
        }

        private object AttachFileWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            string filename = parameter as string;
            // The manager is disposed right after it stores the file; the returned ID and the
            // chosen path travel together to WorkComplete.
            using (AttachmentManager manager = new AttachmentManager(DataRepository.Current))
            {
                return new AttachFileWorkerResult()
                {
                    Filename = filename,
                    AttachmentID = manager.SaveAttachment(filename)
                };
            }
        }

        private void AttachFileWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            IsBusy = false;

            var attachResult = result as AttachFileWorkerResult;
            // IsBusy is already cleared, so a missing result leaves the document unchanged and the
            // editor usable.
            if (attachResult == null)
                return;

            FileAttached = true;
            InitializeWhenFileAttached(attachResult.AttachmentID, attachResult.Filename);

            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(nameof(FileAttached)));
        }

        /// <summary>
        /// For C:\docs\report.pdf this stores the new ID, report.pdf as the original name and .pdf
        /// as the extension, all on the current Value.
        /// </summary>
        private void InitializeWhenFileAttached(string attachmentID, string fileName)
        {
            ((PR3Document)Value).AttachedDataID = attachmentID;
            ((PR3Document)Value).OriginalFilename = Path.GetFileName(fileName);
            ((PR3Document)Value).FileExtension = Path.GetExtension(fileName);
        }

        private void AttachFileWorker_OnError(BackgroundWorkerWindowCover worker, System.Exception ex)
        {
            // The failure is logged with its exception and shown with its message, and the
            // document is left as it was.
            LoggingWrapper.Error("Error attaching file", ex);
            Xceed.Wpf.Toolkit.MessageBox.Show(ex.Message, FormLabels.Attachment, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        #endregion DocumentAttachButton control logic

        #region Base class overrides

        public override IInputElement GetInitialFocus()
        {
            return InitialField;
        }

        public override bool IsValueEmpty()
        {
            var document = Value as PR3Document;
            // Any Value that is not a PR3Document counts as empty, as does one that the validation
            // rules report as empty.
            return (document == null || DocumentReferenceValidationRules.IsEmpty(document));
        }

        public override void SetParameter(string parameter)
        {
            // With the parameter Supplier, the title becomes that word, a space and the document
            // label.
            _windowTitle = $"{parameter} {FormLabels.Document}";
        }

        private class AttachFileWorkerResult
        {
            public string Filename;
            public string AttachmentID;
        }
        #endregion Base class overrides
    }
}
