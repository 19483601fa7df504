namespace ZALRELIN.Device
{
    /// <summary>
    /// The state of an item against what was last saved. The callers use two names for each of
    /// the first three states.
    /// </summary>
    public enum DataItemState
    {
        New,
        Commited,
        Modified,
        Deleted,
        Added = New,
        Unchanged = Commited,
        Edited = Modified,
    }

    /// <summary>
    /// Base of the records that hold an item's saved fields.
    /// </summary>
    public class DataRecord
    {
    }

    /// <summary>
    /// An item that tracks its state: it starts New, AcceptChanges commits it and SetModified marks
    /// a change.
    /// </summary>
    public abstract class DataItem
    {
        private DataItemState itemState = DataItemState.New;

        public DataItemState ItemState
        {
            get { return this.itemState; }
        }

        public virtual void AcceptChanges()
        {
            this.itemState = DataItemState.Commited;
        }

        protected void SetModified()
        {
            this.itemState = DataItemState.Modified;
        }
    }

    /// <summary>
    /// An item whose fields live in a record, created with the item and replaceable.
    /// </summary>
    public abstract class DataItem<TRecord> : DataItem where TRecord : DataRecord, new()
    {
        private TRecord record = new TRecord();

        protected TRecord Record
        {
            get { return this.record; }
            set { this.record = value; }
        }
    }
}
