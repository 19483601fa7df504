using System;

namespace ZALRELIN.Device
{
    public delegate void DataItemCommitEventHandler(object sender, DataItemCommitEventArgs e);

    /// <summary>
    /// An item that a manager committed, and the state it was committed in.
    /// </summary>
    public class DataItemCommitEventArgs : EventArgs
    {
        public DataItemCommitEventArgs(object item, DataItemState state)
        {
            this.Item = item;
            this.State = state;
        }

        public object Item { get; private set; }

        public DataItemState State { get; private set; }
    }

    /// <summary>
    /// An item keyed by an object id.
    /// </summary>
    public interface IObjectIdKeyDataItem
    {
        object Id { get; }
    }

    /// <summary>
    /// An item keyed by a numeric id.
    /// </summary>
    public interface ILongIdKeyDataItem
    {
        long Id { get; }
    }
}
