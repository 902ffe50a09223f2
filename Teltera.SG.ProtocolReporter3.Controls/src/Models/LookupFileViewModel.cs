using System;
using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Lookups;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// One lookup file slot of the lookup files settings: the installed file (OriginalFilename), the file
    /// chosen to replace it (ReplacePath, installed as TargetFilename) and its header. DisplayText is
    /// FormLabels.NoLookupFile for an empty slot, else the file name with author and release date.
    /// </summary>
    public class LookupFileViewModel : PropertyChangeBase
    {
        private string _author;
        private bool _isEmpty = true;
        private string _originalFilename;
        private DateTime? _releaseDate;
        private string _replacePath;
        private string _targetFilename;

        public string Author { get { return _author; } set { _author = value; Changed("Author"); } }
        public bool IsEmpty { get { return _isEmpty; } set { _isEmpty = value; Changed("IsEmpty"); } }
        public string OriginalFilename { get { return _originalFilename; } set { _originalFilename = value; Changed("OriginalFilename"); } }
        public DateTime? ReleaseDate { get { return _releaseDate; } set { _releaseDate = value; Changed("ReleaseDate"); } }
        public string ReplacePath { get { return _replacePath; } set { _replacePath = value; Changed("ReplacePath"); } }
        public string TargetFilename { get { return _targetFilename; } set { _targetFilename = value; Changed("TargetFilename"); } }

        public string DisplayText
        {
            get
            {
                if (IsEmpty || String.IsNullOrWhiteSpace(TargetFilename))
                    return FormLabels.NoLookupFile;
                return new LookupFile() { Filename = TargetFilename, Header = new LookupFileHeader() { Author = Author, ReleaseDate = ReleaseDate } }.ToString();
            }
        }

        private void Changed(string name)
        {
            OnPropertyChanged(name);
            OnPropertyChanged("DisplayText");
        }
    }
}
