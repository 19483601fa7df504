/*
 * Keeps a typed list of items and raises ItemChanged for each change made through Add, Remove,
 * RemoveAt and Clear. ListAdd and ListClear fill or empty the list without raising it. Hosts read
 * it through IDataItemList, typed by the interface, while the owner works with the concrete item
 * type.
 */
using System.Collections;
using System.Collections.Generic;

namespace ZALRELIN.Device
{
    /// <summary>
    /// What a host reads of any item list.
    /// </summary>
    public interface IDataItemList<T> : IEnumerable<T>
    {
        int Count { get; }

        T this[int index] { get; }
    }

    /// <summary>
    /// A list of items that reports its changes through ItemChanged; ListAdd and ListClear change it
    /// without reporting.
    /// </summary>
    public abstract class DataItemList<TItem, TInterface> : DataItemListInternal, IDataItemList<TInterface>
        where TItem : DataItem, TInterface
    {
        private readonly List<TItem> items = new List<TItem>();
        private readonly object syncRoot = new object();

        public void Add(TInterface item)
        {
            // The cast throws InvalidCastException for an item of another implementation, before
            // the list changes or anything is reported.
            this.items.Add((TItem)item);
            this.OnItemChanged(DataItemAction.Add, item);
        }

        public bool Remove(TItem item)
        {
            bool removed = this.items.Remove(item);
            // Only a removal that found the item is reported. Removing an absent item raises
            // nothing and returns false.
            if (removed)
            {
                this.OnItemChanged(DataItemAction.Remove, item);
            }
            return removed;
        }

        public void RemoveAt(int index)
        {
            // The item is read first so the event can carry it. A bad index throws here, before
            // the list changes.
            TItem item = this.items[index];
            this.items.RemoveAt(index);
            this.OnItemChanged(DataItemAction.RemoveAt, item);
        }

        public void Clear()
        {
            this.items.Clear();
            // The event carries a null item for a cleared list.
            this.OnItemChanged(DataItemAction.Cleared, null);
        }

        public void ListAdd(TItem item)
        {
            this.items.Add(item);
        }

        public void ListClear()
        {
            this.items.Clear();
        }

        /// <summary>
        /// Commits every item.
        /// </summary>
        public void AcceptChanges()
        {
            foreach (TItem item in this.items)
            {
                item.AcceptChanges();
            }
        }

        public int Count
        {
            get { return this.items.Count; }
        }

        public TItem this[int index]
        {
            get { return this.items[index]; }
        }

        TInterface IDataItemList<TInterface>.this[int index]
        {
            get { return this.items[index]; }
        }

        /// <summary>
        /// Nothing in this class locks on it. Callers that share the list across threads must lock
        /// on it themselves.
        /// </summary>
        public object SyncRoot
        {
            get { return this.syncRoot; }
        }

        public IEnumerator<TItem> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        IEnumerator<TInterface> IEnumerable<TInterface>.GetEnumerator()
        {
            foreach (TItem item in this.items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.items.GetEnumerator();
        }
    }
}
