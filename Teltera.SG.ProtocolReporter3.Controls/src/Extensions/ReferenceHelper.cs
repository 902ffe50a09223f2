using System;
using System.Linq;
using System.Windows;
using Teltera.SG.ProtocolReporter3.Controls.Models;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls.Extensions
{
    /// <summary>
    /// Helper class that encapsulates opening referenced items.
    /// </summary>
    internal class ReferenceHelper
    {
        private Window _parentWindow;

        /// <summary>
        /// A given reference could have one or more entries to open. This structure is used to encapsulate
        /// the lookup values for a given reference. The database might return more than one echo-entry, or it
        /// might return none.
        /// </summary>
        private struct ReferenceIndex
        {
            public string State { get; set; }
            public string StateCode { get; set; }
            public int Declaration { get; set; }
            public int Entry { get; set; }
        }

        /// <summary>
        /// This item contains a mapping of the search criteria for a given reference to the entry that those
        /// values return.
        /// </summary>
        private System.Collections.Generic.Dictionary<ReferenceIndex, string> _referenceIndexToID = new System.Collections.Generic.Dictionary<ReferenceIndex, string>();

        private EntryEditorModel _entryEditorModel;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReferenceHelper"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="entryEditorModel">The entry editor model.</param>
        public ReferenceHelper(Window parent, EntryEditorModel entryEditorModel)
        {
            this._parentWindow = parent;
            this._entryEditorModel = entryEditorModel;
        }

        /// <summary>
        /// Opens the referenced item.
        /// </summary>
        /// <param name="reference">The reference.</param>
        public void OpenReferencedItem(PR3Reference reference)
        {
            if (reference != null)
            {
                string refID = GetReferenceID(reference);
                if (refID != null)
                {
                    EditorWindowManager.OpenEntryWindow(this._parentWindow, refID, false);
                }
            }
        }

        /// <summary>
        /// Gets the reference identifier.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>System.String.</returns>
        public string GetReferenceID(PR3Reference reference)
        {
            if (!string.IsNullOrWhiteSpace(reference.InternalID))
            {
                // it already has an internal ID, go to it
                return reference.InternalID;
            }

            int? decNumber = GetReferenceOrContainerDeclarationNumber(reference);
            string myState = GetReferenceOrContainerState(reference);
            string myStateCode = GetReferenceOrContainerStateCode(reference);
            int? entryNumber = reference.Entry;

            if ((!string.IsNullOrWhiteSpace(myState) || !string.IsNullOrWhiteSpace(myStateCode)) && decNumber.HasValue && entryNumber.HasValue)
            {
                var refIndex = new ReferenceIndex()
                {
                    State = myState,
                    StateCode = myStateCode,
                    Declaration = decNumber.Value,
                    Entry = entryNumber.Value
                };

                if (!_referenceIndexToID.ContainsKey(refIndex))
                {
                    // need to look it up based on the criteria in the reference
                    using (var er = new EntryReader(DataRepository.Current))
                    {
                        // there should only ever be one item here because we are ID'ed by state/state-code and declaration-number
                        this._referenceIndexToID[refIndex] = er.GetEntryIdsByReference(refIndex.State, refIndex.StateCode, refIndex.Declaration, refIndex.Entry).FirstOrDefault();
                    }
                }

                return _referenceIndexToID[refIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the reference or container declaration number.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>System.Nullable&lt;System.Int32&gt;.</returns>
        private int? GetReferenceOrContainerDeclarationNumber(Data.Common.DataTypes.PR3Reference reference)
        {
            if (reference.Declaration.HasValue)
            {
                return (reference.Declaration.Value);
            }

            if ((this._entryEditorModel != null)
                && (this._entryEditorModel.Entry != null) 
                && (this._entryEditorModel.Entry.DeclarationNumber.HasValue))
            {
                return (this._entryEditorModel.Entry.DeclarationNumber.Value);

            }

            return null;
        }

        /// <summary>
        /// Gets the state of the reference or container.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>System.String.</returns>
        private string GetReferenceOrContainerState(Data.Common.DataTypes.PR3Reference reference)
        {
            if (!string.IsNullOrWhiteSpace(reference.State))
            {
                return (reference.State);
            }

            if ((this._entryEditorModel != null)
                && (this._entryEditorModel.Entry != null) 
                && (!string.IsNullOrWhiteSpace(this._entryEditorModel.Entry.State)))
            {
                return (this._entryEditorModel.Entry.State);
            }

            return null;
        }

        /// <summary>
        /// Gets the state code of the reference or container.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>System.String.</returns>
        private string GetReferenceOrContainerStateCode(Data.Common.DataTypes.PR3Reference reference)
        {
            if (!string.IsNullOrWhiteSpace(reference.StateCode)) 
            {
                return (reference.StateCode);
            }

            if ((_entryEditorModel != null)
                && (_entryEditorModel.Entry != null) 
                && (!string.IsNullOrWhiteSpace(_entryEditorModel.Entry.StateCode)))
            {
                return (_entryEditorModel.Entry.StateCode);
            }

            return null;
        }
    }
}
