/*
 * Holds the state of a lookup-table export dialog: the tables the user can pick, the target file
 * name and author, the finish-page result flags, and a title and description. Each setter raises
 * change notifications for the computed properties that depend on it, such as CanExport, CanFinish
 * and FinalSuccess, so bound views re-read them. TableToggled re-raises the selection-related
 * notifications and then asks every table to re-raise its own Selected count. CanExport checks the
 * target path against the file system each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.IO;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data;
using System.ComponentModel;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public class ExportLookupFileModel : PropertyChangeBase
    {
        #region properties

        /// <summary>
        /// Null until assigned; the selection properties below treat null as no tables rather than
        /// throwing.
        /// </summary>
        public List<TableExportSelection> Data { get; set; }

        public IEnumerable<TableExportSelection> SelectedData
        {
            get
            {
                if (Data == null) return null;
                // A table counts as selected when its Selected row count is above zero, for
                // example 3 of 10 rows checked. The query is lazy, so it is re-evaluated on every
                // enumeration.
                return Data.Where(d => d.Selected > 0);
            }
        }

        #endregion

        #region State

        #region Event Handlers

        /// <summary>
        /// Requires Data to be set, because the loop below dereferences it after the notifications
        /// have been raised.
        /// </summary>
        public void TableToggled()
        {
            OnPropertyChanged("HasSelectedData");
            OnPropertyChanged("Data");
            OnPropertyChanged("SelectedData");

            foreach (var item in Data)
            {
                // Each table re-raises its Selected notification unless it is in the middle of its
                // own ToggleAll.
                item.RowToggled();
            }

        }



        #endregion

        #region Models


        #endregion


        #region Dependant Properties

        /// <summary>
        /// Returns false when Data is null and true as soon as one table has at least one checked
        /// row.
        /// </summary>
        public bool HasSelectedData
        {
            get
            {
                if (Data != null)
                    return Data.Any(t => t.Selected > 0);
                return false;
            }
        }
        #endregion


        #region Export File details

        string _exportFilename;
        public string ExportFilename
        {
            get { return _exportFilename; }
            set
            {
                // The comparison is made before assigning, so only a real change raises events.
                // CanExport and CanFinish depend on this value.
                bool notify = _exportFilename != value;
                _exportFilename = value;
                if (notify)
                {
                    OnPropertyChanged("ExportFilename");
                    OnPropertyChanged("CanExport");
                    OnPropertyChanged("CanFinish");
                }
            }
        }

        string _exportAuthor;
        public string ExportAuthor
        {
            get { return _exportAuthor; }
            set
            {
                bool notify = _exportAuthor != value;
                _exportAuthor = value;
                if (notify)
                {
                    OnPropertyChanged("ExportAuthor");
                    OnPropertyChanged("CanExport");
                    OnPropertyChanged("CanFinish");
                }
            }
        }

        public bool CanExport
        {
            get
            {

                // Both fields must have non-blank text. For example, "C:\out\lookup.xml" splits
                // into the folder "C:\out" and the name "lookup.xml".
                if (String.IsNullOrWhiteSpace(ExportFilename) || String.IsNullOrWhiteSpace(ExportAuthor))
                    return false;

                string path = Path.GetDirectoryName(ExportFilename);
                // A bare name such as "lookup.xml" has an empty folder part and is rejected, so a
                // folder must always be given.
                if (String.IsNullOrEmpty(path))
                    return false;
                path = Path.GetFullPath(path);
                string filename = Path.GetFileName(ExportFilename);

                // Only the folder has to exist already; the file itself is not checked.
                if (!Directory.Exists(path))
                    return false;
                foreach (char c in Path.GetInvalidPathChars())
                {
                    if (path.Contains(c))
                        return false;
                }
                foreach (char c in Path.GetInvalidFileNameChars())
                {
                    if (filename.Contains(c))
                        return false;
                }
                return true;

            }
        }

        #endregion

        #region Finish Page

        bool _finalError;
        public bool FinalError
        {
            get { return _finalError; }
            // This setter notifies on every assignment, even when the value does not change.
            set { _finalError = value; OnPropertyChanged("FinalError"); OnPropertyChanged("FinalSuccess"); OnPropertyChanged("CanFinish"); }
        }

        bool _finalWarning;
        public bool FinalWarning
        {
            get { return _finalWarning; }
            set { _finalWarning = value; OnPropertyChanged("FinalWarning"); OnPropertyChanged("FinalSuccess"); OnPropertyChanged("CanFinish"); }
        }

        public bool FinalSuccess
        {
            // True only when neither the warning flag nor the error flag is set.
            get { return !FinalWarning && !FinalError; }
        }

        string _userMessage;
        public string UserMessage
        {
            get { return _userMessage; }
            set { _userMessage = value; OnPropertyChanged("UserMessage"); }
        }

        public bool CanFinish
        {
            get
            {
                // Finishing needs both no error and a currently valid export target, so deleting
                // the folder disables it.
                return !FinalError && CanExport;
            }
        }

        #endregion

        #region Action Parent properties

        string _title;
        public string Title
        {
            get { return _title; }
            set { _title = value;  OnPropertyChanged("Title"); }
        }


        string _description;
        public string Description
        {
            get { return _description; }
            set { _description = value; OnPropertyChanged("Description"); }
        }



        #endregion


        #endregion

    }
}
