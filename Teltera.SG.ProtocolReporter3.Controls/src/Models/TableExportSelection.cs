/*
 * Models the per-table and per-row check boxes of the lookup export. Each RowExportSelection
 * reports its changes to its parent table, which re-raises its derived Selected count. ToggleAll
 * sets every row while suppressing those per-row table notifications, then raises a single one at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    public class TableExportSelection : PropertyChangeBase
    {
        #region constructors

        #endregion

        #region State

        #region Event Handlers

        /// <summary>
        /// Requires Rows to be set. With 100 rows, the table raises one Selected notification
        /// instead of 100, although each row still raises its own. The flag is cleared before the
        /// final RowToggled call so that call is not suppressed.
        /// </summary>
        public void ToggleAll(bool selected)
        {
            isTogglingAll = true;
            foreach (var item in Rows)
            {
                item.Selected = selected;
            }
            isTogglingAll = false;

            RowToggled();
        }

        public void RowToggled()
        {
            // This return is skipped only while ToggleAll is looping over the rows.
            if (isTogglingAll) return;

            OnPropertyChanged("Selected");
        }

        #endregion

        #region Models

        #endregion

        #region Dependant States

        #endregion

        #endregion

        #region Dependant Properties

        /// <summary>
        /// A count, not a flag. It is 0 when Rows is null; otherwise it is the number of checked
        /// rows, for example 3 of Total 10.
        /// </summary>
        public int Selected
        {
            get{
                if (Rows == null) return 0;
                return Rows.Where(r => r.Selected).Count();
            }
        }

        public int Total
        {
            get
            {
                if (Rows == null) return 0;
                return Rows.Count;
            }
        }

        #endregion

        #region Static Properties

        public string[] TextColumns { get; set; }
        public string[] FlagColumns { get; set; }
        public string[] AllColumnNames { get; set; }

        #endregion

        #region Models
        public ExportLookupFileModel Parent { get; set; }
        public string ID { get; set; }
        public string DisplayName { get; set; }        
        public IList<RowExportSelection> Rows { get; set; }
        /// <summary>
        /// A lazy query that requires Rows to be non-null when it is enumerated.
        /// </summary>
        public IEnumerable<RowExportSelection> SelectedRows { get { return Rows.Where(r => r.Selected); } }
        private bool isTogglingAll = false;
        #endregion


    }

    public class RowExportSelection : PropertyChangeBase
    {

        public TableExportSelection Parent { get; set; }

        bool _selected;
        public bool Selected
        {
            get { return _selected; }
            // Notifies on every assignment. A row with no Parent still works but does not update
            // any table count.
            set { _selected = value; OnPropertyChanged("Selected"); if (Parent != null) Parent.RowToggled(); }
        }

        public DataRowView Row { get; set; }

    }
}
