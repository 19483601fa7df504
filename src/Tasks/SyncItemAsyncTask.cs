namespace ZALRELIN.Tasks
{
    /// <summary>
    /// The save of one item: it completes like any task and also reports to the item handler.
    /// </summary>
    public class SyncItemAsyncTask : AsyncTask
    {
        private SyncItemCompletedHandler itemCompleted;
        private object item;

        public SyncItemAsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState,
                                 SyncItemCompletedHandler itemCompleted, object item)
            : base(work, workUserState, completed, userState)
        {
            this.itemCompleted = itemCompleted;
            this.item = item;
        }

        protected override void OnCompleted(SyncCompletedEventArgs e)
        {
            base.OnCompleted(e);
            if (this.itemCompleted != null)
            {
                this.itemCompleted(this, new SyncItemCompletedEventArgs(e.Result, e.UserState, this.item));
            }
        }
    }
}
