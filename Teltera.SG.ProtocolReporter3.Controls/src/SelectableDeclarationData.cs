/*
 * Wraps one declaration item with a checked flag for a selection list, and sorts it once, at
 * construction, into a submission or an entry so the list can treat the two kinds differently.
 */
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using System.ComponentModel;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    public class SelectableDeclarationData : INotifyPropertyChanged
    {
        /// <summary>
        /// DataType is set only here, from the runtime type of data; an item of neither kind, or
        /// null, keeps the enum's default value, and later changes to Data leave it unchanged.
        /// </summary>
        public SelectableDeclarationData(IDeclarationData data, bool isSelected)
        {
            Data = data;
            IsChecked = isSelected;

            if (Data is PR3Submission)
            {
                DataType = SelectableDeclarationDataType.Submission;
            }
            else if (Data is PR3Entry)
            {
                DataType = SelectableDeclarationDataType.Entry;
            }
        }

        private bool _isChecked = false;
        public bool IsChecked
        {
            get => _isChecked;
            set { _isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        public SelectableDeclarationDataType DataType { get; private set; }
        public IDeclarationData Data { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
