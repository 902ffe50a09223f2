using System.Collections.ObjectModel;
using System.Linq;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Model of the FilesSelector: the files of the folder with a tick each, and the names of the ticked ones.
    /// </summary>
    public class FilesSelectorModel : PropertyChangeBase
    {
        private ObservableCollection<SelectableFile> _files;
        private ObservableCollection<string> _selectedFiles = new ObservableCollection<string>();

        public ObservableCollection<SelectableFile> Files
        {
            get { return _files; }
            set { _files = value; OnPropertyChanged("Files"); UpdateSelectedFiles(); }
        }

        public ObservableCollection<string> SelectedFiles
        {
            get { return _selectedFiles; }
        }

        /// <summary>
        /// Refills SelectedFiles from the ticked files (in list order) and announces it.
        /// </summary>
        public void UpdateSelectedFiles()
        {
            _selectedFiles.Clear();
            if (_files != null)
            {
                foreach (var file in _files.Where(f => f.IsSelected))
                    _selectedFiles.Add(file.FileName);
            }
            OnPropertyChanged("SelectedFiles");
        }
    }

    /// <summary>
    /// A file name with a tick.
    /// </summary>
    public class SelectableFile : PropertyChangeBase
    {
        private bool _isSelected;

        public SelectableFile(string fileName, bool isSelected)
        {
            FileName = fileName;
            _isSelected = isSelected;
        }

        public string FileName { get; private set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; OnPropertyChanged("IsSelected"); }
        }
    }
}
