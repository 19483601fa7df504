namespace ZALRELIN.Tasks
{
    /// <summary>
    /// A task that is already complete with the given result when it is created.
    /// </summary>
    public class DummyAsyncTask : AsyncTask
    {
        public DummyAsyncTask(bool result, SyncCompletedHandler completed, object userState)
            : base(completed, userState)
        {
            this.FireCompleted(result);
        }
    }
}
