using System.Threading;

namespace ZALRELIN.Device.Base
{
    /// <summary>
    /// Data that is read from the device on Load: the load runs OnLoad in a task and records
    /// whether it succeeded.
    /// </summary>
    public abstract class ReadSync
    {
        private SyncState syncState;
        private int syncVersion;

        /// <summary>
        /// Starts the load and returns its task.
        /// </summary>
        public IAsyncTask Load(SyncCompletedHandler completed, object userState)
        {
            AsyncTask task = new AsyncTask(this.OnLoadWork, null, completed, userState);
            task.Start();
            return task;
        }

        private bool OnLoadWork(AsyncTask task, object userState)
        {
            this.syncState = SyncState.Loading;
            bool result = false;
            try
            {
                result = this.OnLoad(task, userState);
            }
            finally
            {
                this.syncState = result ? SyncState.Loaded : SyncState.Failed;
                Interlocked.Increment(ref this.syncVersion);
            }
            return result;
        }

        /// <summary>
        /// Reads the data; runs on the load task's thread.
        /// </summary>
        protected abstract bool OnLoad(AsyncTask task, object userState);

        public SyncState SyncState
        {
            get { return this.syncState; }
        }

        /// <summary>
        /// Goes up by one with every load.
        /// </summary>
        public int SyncVersion
        {
            get { return this.syncVersion; }
        }
    }
}
