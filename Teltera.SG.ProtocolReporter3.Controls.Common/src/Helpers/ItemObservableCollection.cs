/*
 * Forwards each PropertyChanged of the items it holds through ItemPropertyChanged, subscribing
 * when an item enters and unsubscribing when it leaves.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Teltera.SG.ProtocolReporter3.Data.Common.Helpers
{
    /// <summary>
    /// An observable collection that also reports property changes of its items.
    /// </summary>
    public class ItemObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// The sender is the changed item, not the collection.
        /// </summary>
        public event PropertyChangedEventHandler ItemPropertyChanged;

        public ItemObservableCollection()
        {
        }

        public ItemObservableCollection(IEnumerable<T> items)
            : base(items)
        {
            // The base constructor adds these items without InsertItem, so they are subscribed
            // here.
            foreach (T item in this)
                item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void SetItem(int index, T item)
        {
            // The old item is unsubscribed before it is replaced, so it no longer raises events
            // through this collection.
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.SetItem(index, item);
            item.PropertyChanged += Item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            this[index].PropertyChanged -= Item_PropertyChanged;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            // Unsubscribes before the base clears, while the items can still be enumerated.
            foreach (T item in this)
                item.PropertyChanged -= Item_PropertyChanged;
            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(sender, e);
        }
    }
}
