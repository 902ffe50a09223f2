using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Common.Templates;
using Teltera.SG.ProtocolReporter3.Data.Managers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Teltera.SG.ProtocolReporter3.Controls.Models
{
    /// <summary>
    /// Encapsulates the current status of the entries grid and notifies any subscribers of
    /// entry grid change events.
    /// </summary>
    internal class SubmissionEntriesGridModel : PropertyChangeBase, IDisposable
    {
        private bool _readOnlyMode;

        /// <summary>
        /// Gets or sets a value indicating whether read only mode.
        /// </summary>
        /// <value><c>true</c> if read only mode; otherwise, <c>false</c>.</value>
        public bool ReadOnlyMode
        {
            get { return _readOnlyMode; }
            set
            {
                _readOnlyMode = value;
                OnPropertyChanged("ReadOnlyMode");
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SubmissionEntriesGridModel"/> class.
        /// </summary>
        /// <param name="submission">The submission.</param>
        /// <param name="articleInfo">The article information.</param>
        /// <param name="declaration">The declaration.</param>
        /// <param name="declarationArticles">The declaration articles.</param>
        /// <param name="readOnlyMode">if set to <c>true</c> [read only mode].</param>
        public SubmissionEntriesGridModel(PR3Submission submission, ArticleInfo articleInfo, PR3Declaration declaration, IEnumerable<ArticleInfo> declarationArticles, bool readOnlyMode)
        {
            this.Submission = submission;
            this.Declaration = declaration;
            this.ArticleInfo = articleInfo;
            this.ArticleOrder = declarationArticles;
            this.ReadOnlyMode = readOnlyMode;
            this.HasOtherArticleTypes = declarationArticles.Any((ArticleInfo da) => { return da.ID != this.ArticleInfo.ID; });

            LoadPlugin();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Loads the plugin.
        /// </summary>
        private void LoadPlugin()
        {
            if (PluginManager.IsInitialized)
            {
                this.Plugin = PluginManager.Current.GetPlugin(this.Declaration.DataTemplateCode);
            }
        }

        /// <summary>
        /// Forces the renumber.
        /// </summary>
        public void ForceRenumber()
        {
            this.Declaration.RenumberEntries(from ai in ArticleOrder select ai.ID);
            RefreshEntries();
        }

        /// <summary>
        /// Removes the entries.
        /// </summary>
        /// <param name="entries">The entries.</param>
        public void RemoveEntries(List<PR3Entry> entries)
        {
            foreach (var entry in entries)
            {
                this.Declaration.Entries.Remove(entry);
            }
        }

        private List<string> _addedEntries = new List<string>();

        /// <summary>
        /// Gets the added entries.
        /// </summary>
        public List<string> AddedEntries
        {
            get { return this._addedEntries; }
        }

        /// <summary>
        /// Adds the entries.
        /// </summary>
        /// <param name="entryIds">The entry ids.</param>
        public void AddEntries(IEnumerable<string> entryIds)
        {
            AddedEntries.Clear();
            foreach (var id in entryIds)
            {
                AddedEntries.Add(id);
            }
        }

        /// <summary>
        /// Gets the plugin.
        /// </summary>
        public DataTemplatePluginBase Plugin { get; private set; }

        /// <summary>
        /// Gets the submission.
        /// </summary>
        public PR3Submission Submission { get; private set; }

        /// <summary>
        /// Gets the declaration.
        /// </summary>
        public PR3Declaration Declaration { get; private set; }

        /// <summary>
        /// Gets the article information.
        /// </summary>
        public ArticleInfo ArticleInfo { get; private set; }

        /// <summary>
        /// Gets or sets the article order.
        /// </summary>
        private IEnumerable<ArticleInfo> ArticleOrder { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [has other article types].
        /// </summary>
        private bool HasOtherArticleTypes { get; set; }

        /// <summary>
        /// Forces the entries to trigger property change.
        /// </summary>
        public void RefreshEntries()
        {
            this.OnPropertyChanged("Entries");
        }

        /// <summary>
        /// Gets a value indicating whether entries can be added.
        /// </summary>
        public bool CanAddEntries
        {
            get
            {
                // once a CI or CIP submission is made, we don't allow extra entries from outside
                return (Plugin != null) && (ArticleInfo != null) && (Declaration != null)
                    && (Declaration.DeclarationType != PR3DeclarationType.NothingToDeclare) && !_readOnlyMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can renumber entry.
        /// </summary>
        /// <value><c>true</c> if this instance can renumber entry; otherwise, <c>false</c>.</value>
        public bool CanRenumberEntries
        {
            get
            {
                return (this.Declaration.Entries.Count > 1) && !_readOnlyMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can remove entries.
        /// </summary>
        /// <value><c>true</c> if this instance can remove entries; otherwise, <c>false</c>.</value>
        public bool CanRemoveEntries
        {
            get
            {
                // no selection, no removal
                return this.SelectedEntries.Count > 0 && !_readOnlyMode;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance can edit entries.
        /// </summary>
        /// <value><c>true</c> if this instance can edit entries; otherwise, <c>false</c>.</value>
        public bool CanEditEntries
        {
            get
            {
                // no selection, no editing
                return this.SelectedEntries.Count > 0 && !_readOnlyMode;
            }
        }

        private ObservableCollection<PR3Entry> _selectedEntries = new ObservableCollection<PR3Entry>();

        /// <summary>
        /// Gets the selected entries.
        /// </summary>
        public ObservableCollection<PR3Entry> SelectedEntries
        {
            get { return this._selectedEntries; }
        }

        /// <summary>
        /// Gets the entries.
        /// </summary>
        public IList<PR3Entry> Entries
        {
            get
            {
                return this.Declaration.Entries.Where((PR3Entry e) => { return e.APArticle == this.ArticleInfo.ID; }).OrderBy((PR3Entry e) => { return e.EntryNumber; }).ToList();
            }
        }
    }
}
