using System;

namespace ZALRELIN.Device
{
    public enum DataItemAction
    {
        Add,
        Remove,
        RemoveAt,
        Cleared,
    }

    public delegate void DataItemChangeEventHandler(object sender, DataItemChangeEventArgs e);

    /// <summary>
    /// What changed in a list, and the item concerned (null when the list was cleared).
    /// </summary>
    public class DataItemChangeEventArgs : EventArgs
    {
        public DataItemChangeEventArgs(DataItemAction action, object item)
        {
            this.Action = action;
            this.Item = item;
        }

        public DataItemAction Action { get; private set; }

        public object Item { get; private set; }
    }

    /// <summary>
    /// The part of every item list that its owner listens to.
    /// </summary>
    public abstract class DataItemListInternal
    {
        public event DataItemChangeEventHandler ItemChanged;

        protected void OnItemChanged(DataItemAction action, object item)
        {
            DataItemChangeEventHandler handler = this.ItemChanged;
            if (handler != null)
            {
                handler(this, new DataItemChangeEventArgs(action, item));
            }
        }
    }
}
