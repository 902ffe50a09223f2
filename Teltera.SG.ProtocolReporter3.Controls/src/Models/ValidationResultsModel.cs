using Teltera.SG.ProtocolReporter3.Controls.Common;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// Model of the Validation Results having change notification.
    /// </summary>
    internal class ValidationResultsModel : PropertyChangeBase
    {
        /// <summary>
        /// Occurs when [results bound].
        /// </summary>
        public event Action ResultsBound;

        /// <summary>
        /// Sets the results.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="entries">The entries.</param>
        /// <param name="submissions">The submissions.</param>
        public void SetResults(ValidationResultSet results, IEnumerable<PR3Entry> entries = null, IEnumerable<PR3Submission> submissions = null)
        {
            this.Results = results;

            // If this will only be for one [any submission or inventory, or one entry] then the title can just be a value from
            // the simple items.
            if ((entries == null) && (submissions == null))
            {
                this.ShowTitleColumn = false;
                return;
            }
            else
            {
                this.ShowTitleColumn = true;
                // need to look up the object title
                foreach (var r in this.Results)
                {
                    var e = entries == null ? null : entries.Where((PR3Entry ent) => { return ent.InternalID.Equals(r.InternalID); });
                    if ((entries != null) && (e.Any()))
                    {
                        r.ObjectDisplayName = e.First().ToString();
                        continue;
                    }
                    var f = submissions == null ? null : submissions.Where((PR3Submission sub) => { return sub.InternalID.Equals(r.InternalID); });
                    if ((submissions != null) && (f.Any()))
                    {
                        r.ObjectDisplayName = f.First().ToString();
                        continue;
                    }
                }
            }
        }

        #region Field Bindings

        private string _title;

        /// <summary>
        /// Gets or sets the editor.
        /// </summary>
        public IValidatableEditor Editor { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show title column].
        /// </summary>
        /// <value><c>true</c> if [show title column]; otherwise, <c>false</c>.</value>
        public bool ShowTitleColumn { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = string.Format(FormLabels.ValidationResults, value);
                this.OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets the warning count.
        /// </summary>
        /// <value>The warning count.</value>
        public int WarningCount
        {
            get
            {
                if (_results == null) return 0;
                return _results.Count((PR3ValidationResult r) => r.MessageType == ValidationMessageType.Warning);
            }
        }

        /// <summary>
        /// Gets the error count.
        /// </summary>
        /// <value>The error count.</value>
        public int ErrorCount
        {
            get
            {
                if (_results == null) return 0;
                return _results.Count((PR3ValidationResult r) => r.MessageType == ValidationMessageType.Error);
            }
        }

        /// <summary>
        /// Gets the info count
        /// </summary>
        /// <value>The info count.</value>
        public int InfoCount
        {
            get
            {
                if (_results == null) return 0;
                return _results.Count((PR3ValidationResult r) => r.MessageType == ValidationMessageType.Info);
            }
        }

        private bool _showErrors = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show errors].
        /// </summary>
        /// <value><c>true</c> if [show errors]; otherwise, <c>false</c>.</value>
        public bool ShowErrors
        {
            get { return _showErrors; }
            set
            {
                _showErrors = value;
                OnPropertyChanged("ShowErrors");
            }
        }

        private bool _showWarnings = true;

        /// <summary>
        /// Gets or sets a value indicating whether [show warnings].
        /// </summary>
        /// <value><c>true</c> if [show warnings]; otherwise, <c>false</c>.</value>
        public bool ShowWarnings
        {
            get { return _showWarnings; }
            set
            {
                _showWarnings = value;
                OnPropertyChanged("ShowWarnings");
            }
        }

        private bool _showInfo;

        /// <summary>
        /// Gets or sets a value indicating whether [show info].
        /// </summary>
        /// <value><c>true</c> if [show info]; otherwise, <c>false</c>.</value>
        public bool ShowInfo
        {
            get { return _showInfo; }
            set
            {
                _showInfo = value;
                OnPropertyChanged("ShowInfo");
            }
        }

        private ValidationResultSet _results;

        /// <summary>
        /// Gets or sets the results.
        /// </summary>
        /// <value>The results.</value>
        public ValidationResultSet Results
        {
            get { return _results; }
            set
            {
                _results = value;
                OnPropertyChanged("Results");
                OnPropertyChanged("WarningCount");
                OnPropertyChanged("ErrorCount");
                OnPropertyChanged("InfoCount");

                if (this.ResultsBound != null)
                {
                    this.ResultsBound();
                }
            }
        }

        #endregion
    }
}
