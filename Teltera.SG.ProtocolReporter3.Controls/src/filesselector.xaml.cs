/*
 * Lists the .txt and .xml names of a chosen folder in a checkable grid and mirrors the checked
 * names into a bindable collection. RefreshFiles clears the model's selection and hands the folder
 * to the window-cover worker. The worker's DoWork scans the folder, and WorkComplete stores the
 * result in the model's Files. The control listens to its model: a new Files list unchecks the
 * check-all box, and a changed SelectedFiles is copied into the SelectedFiles property before
 * SelectedFilesChanged fires.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DataGridExtensions;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common;
using Xceed.Wpf.Toolkit;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for FilesSelector.xaml
    /// </summary>
    public partial class FilesSelector : UserControl
    {
        #region Fields

        /// <summary>
        /// Raised only after SelectedFiles has been refilled, so handlers can read the new
        /// selection from the sender.
        /// </summary>
        public event Action<FilesSelector> SelectedFilesChanged;

        private FilesSelectorModel _model;

        #endregion

        #region Properties

        /// <summary>
        /// Binds two-way by default, so a binding on SelectedFiles needs no explicit Mode.
        /// </summary>
        public static readonly DependencyProperty SelectedFilesProperty = 
            DependencyProperty.Register(
                "SelectedFiles", 
                typeof(ObservableCollection<string>), 
                typeof(FilesSelector), 
                new FrameworkPropertyMetadata(
                    new ObservableCollection<string>(), 
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ObservableCollection<string> SelectedFiles 
        {
            get { return (ObservableCollection<string>)GetValue(SelectedFilesProperty); }
            private set { SetValue(SelectedFilesProperty, value); }
        }

        #endregion

        #region Constructor

        public FilesSelector()
        {
            this.InitializeComponent();

            SelectedFiles = new ObservableCollection<string>();

            _model = new FilesSelectorModel();
            _model.PropertyChanged += Model_PropertyChanged;
            this.DataContext = _model;
        }

        #endregion

        #region Private methods

        private void TriggerSelectedFilesChanged()
        {
            if (SelectedFilesChanged != null)
                SelectedFilesChanged(this);
        }

        /// <summary>
        /// The model is the grid's DataContext, so its property names here are the same ones the
        /// XAML binds to.
        /// </summary>
        private void Model_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Files")
            {
                SelectableDataGrid.SetCheckAllBoxState(FilesSelectorGrid, false);
            }
            else
            if (e.PropertyName == "SelectedFiles")
            {
                // Clears and refills the existing collection instead of replacing it, so bindings
                // and CollectionChanged listeners on that instance keep working.
                SelectedFiles.Clear();
                SelectedFiles.AddRange(_model.SelectedFiles);

                TriggerSelectedFilesChanged();
            }
        }

        private object LoadFilesWorker_DoWork(BackgroundWorkerWindowCover worker, object parameter)
        {
            LoadFilesWorkerParameter workerParameter = parameter as LoadFilesWorkerParameter;
            // A parameter of the wrong type yields null, which WorkComplete then stores as a null
            // Files list.
            if (workerParameter == null)
                return null;

            string folderName = workerParameter.FolderName;

            //Scan for files
            ObservableCollection<SelectableFile> result = new ObservableCollection<SelectableFile>();
            // The file names carry no directory part, and all start unchecked; .txt names come
            // before .xml names, without sorting. An empty folder yields an empty collection,
            // while a missing folder makes Directory.GetFiles throw.
            result.AddRange(
                Directory.GetFiles(folderName, "*.txt")
                    .Select(f => new SelectableFile(Path.GetFileName(f), false)));
            result.AddRange(
                Directory.GetFiles(folderName, "*.xml")
                    .Select(f => new SelectableFile(Path.GetFileName(f), false)));

            return result;
        }

        private void LoadFilesWorker_WorkComplete(BackgroundWorkerWindowCover worker, object result)
        {
            _model.Files = result as ObservableCollection<SelectableFile>;
        }

        private void LoadFilesWorker_OnError(BackgroundWorkerWindowCover worker, Exception ex)
        {
            Window owner = Window.GetWindow(this);
            // The exception message becomes the text, and the owning window's title becomes the
            // caption.
            Xceed.Wpf.Toolkit.MessageBox.Show(owner, ex.Message, owner.Title, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        #endregion

        #region Public methods

        public void RefreshFiles(string folderName)
        {
            //First clear out the selected files
            if(_model.SelectedFiles != null)
                _model.SelectedFiles.Clear();
            //Load new list of files
            LoadFilesWorker.StartBackgroundWorker(new LoadFilesWorkerParameter() {
                FolderName = folderName
            }, null);
        }

        #endregion

        #region Private classes

        private class LoadFilesWorkerParameter
        {
            public string FolderName;
        }

        #endregion

        private void FilesSelectorGrid_LoadingRow(object sender, DataGridRowEventArgs e)
        {
        }

        private void FilesSelectorGrid_CheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            // Each checkbox change makes the model rebuild its selection; the result comes back
            // through Model_PropertyChanged.
            _model.UpdateSelectedFiles();
        }
    }
}
