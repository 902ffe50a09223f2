/*
 * Lists the entry or submission headers of the database (by SelectorMode) in a tick box grid and
 * keeps the ticked ones in SelectedDeclarationData. Filter, when set, decides which headers are
 * listed. Ticks are remembered by InternalID, so SetSelected may run before the data is loaded and
 * RefreshData(true) keeps them across a reload. Every change of the ticks raises
 * SelectedItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Teltera.SG.ProtocolReporter3.Controls.Common.DataGridFilters;
using Teltera.SG.ProtocolReporter3.Controls.Extensions;
using Teltera.SG.ProtocolReporter3.Data.Common.DataTypes;
using Teltera.SG.ProtocolReporter3.Data.Common.Managers;
using Teltera.SG.ProtocolReporter3.Data.Managers;

namespace Teltera.SG.ProtocolReporter3.Controls
{
    /// <summary>
    /// Interaction logic for DeclarationDataSelector.xaml
    /// </summary>
    public partial class DeclarationDataSelector : UserControl
    {
        public enum DeclarationDataSelectorMode
        {
            Entries,
            Submissions
        }

        /// <summary>
        /// Raised after SelectedDeclarationData has been refilled.
        /// </summary>
        public event Action<DeclarationDataSelector> SelectedItemsChanged;

        private DeclarationDataSelectorMode? _selectorMode = DeclarationDataSelectorMode.Entries;
        private List<SelectableDeclarationData> _items = new List<SelectableDeclarationData>();

        public DeclarationDataSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Which headers are listed; setting it reloads the list and keeps the ticks, null empties it.
        /// </summary>
        public DeclarationDataSelectorMode? SelectorMode
        {
            get { return _selectorMode; }
            set
            {
                _selectorMode = value;
                RefreshData(true);
            }
        }

        /// <summary>
        /// Decides which headers are listed; null lists all of them.
        /// </summary>
        public Predicate<IDeclarationData> Filter { get; set; }

        /// <summary>
        /// The ticked headers.
        /// </summary>
        public ObservableCollection<IDeclarationData> SelectedDeclarationData { get; } = new ObservableCollection<IDeclarationData>();

        /// <summary>
        /// The ticked headers that pass the filter.
        /// </summary>
        public IEnumerable<IDeclarationData> SelectedFilteredDeclarationData
        {
            get { return SelectedDeclarationData.Where(d => Filter == null || Filter(d)).ToList(); }
        }

        /// <summary>
        /// Ticks the given items (matched by InternalID) and unticks all others.
        /// </summary>
        public void SetSelected(IEnumerable<IDeclarationData> items)
        {
            SelectedDeclarationData.Clear();
            SelectedDeclarationData.AddRange(items);
            var ids = new HashSet<string>(SelectedDeclarationData.Select(d => d.InternalID));
            foreach (var item in _items)
            {
                item.IsChecked = ids.Contains(item.Data.InternalID);
            }
            SelectorGrid.Items.Refresh();
            TriggerSelectedItemsChanged();
        }

        /// <summary>
        /// Reads the headers of the current mode again; keepSelection false unticks everything.
        /// </summary>
        public void RefreshData(bool keepSelection)
        {
            if (!keepSelection)
            {
                SelectedDeclarationData.Clear();
            }
            var ids = new HashSet<string>(SelectedDeclarationData.Select(d => d.InternalID));

            IEnumerable<IDeclarationData> data = new IDeclarationData[0];
            if (SelectorMode == DeclarationDataSelectorMode.Entries)
            {
                using (var reader = new EntryReader(DataRepository.Current))
                {
                    data = reader.GetAllEntryHeaders().ToList();
                }
            }
            else if (SelectorMode == DeclarationDataSelectorMode.Submissions)
            {
                using (var reader = new SubmissionReader(DataRepository.Current))
                {
                    data = reader.GetAllSubmissionHeaders().ToList();
                }
            }

            _items = data.Where(d => Filter == null || Filter(d))
                .Select(d => new SelectableDeclarationData(d, ids.Contains(d.InternalID)))
                .ToList();
            SelectorGrid.ItemsSource = _items;
            SelectableDataGrid.SetCheckAllBoxState(SelectorGrid, _items.Any() && _items.All(i => i.IsChecked));

            // The selection now holds the freshly read objects of the ticked headers.
            SelectedDeclarationData.Clear();
            SelectedDeclarationData.AddRange(_items.Where(i => i.IsChecked).Select(i => i.Data));
            TriggerSelectedItemsChanged();
        }

        private void SelectorGrid_CheckboxStateChanged(object sender, RoutedEventArgs e)
        {
            SelectedDeclarationData.Clear();
            SelectedDeclarationData.AddRange(_items.Where(i => i.IsChecked).Select(i => i.Data));
            TriggerSelectedItemsChanged();
        }

        private void TriggerSelectedItemsChanged()
        {
            if (SelectedItemsChanged != null)
                SelectedItemsChanged(this);
        }
    }
}
