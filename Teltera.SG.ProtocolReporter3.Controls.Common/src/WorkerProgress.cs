using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Common
{
    /// <summary>
    /// Worker progress object that reflects the relative completion of a job by a background worker class
    /// </summary>
    public class WorkerProgress : PropertyChangeBase
    {
        /// <summary>
        /// Sequence value for the current completed item. Usually starts at 0.
        /// </summary>
        public int Current
        {
            get { return (_current); }
            set
            {
                bool notify = _current != value;
                _current = value;
                if (notify) OnPropertyChanged("Current");
            }
        }
        private int _current;

        /// <summary>
        /// Sequence value that represents the total number of incremental items to process.
        /// </summary>
        public int Total
        {
            get { return (_total); }
            set
            {
                bool notify = _total != value;
                _total = value;
                if (notify) OnPropertyChanged("Total");
            }
        }
        private int _total;

        /// <summary>
        /// Message to display to user at the current calculation point.
        /// </summary>
        public string Message
        {
            get { return (_message); }
            set 
            { 
                bool notify = _message != value;
                _message = value;
                if (notify) OnPropertyChanged ("Message");
            }
        }
        private string _message;

    }
}
