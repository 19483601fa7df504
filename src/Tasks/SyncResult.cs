using System;

namespace ZALRELIN.Tasks
{
    /// <summary>
    /// How a task ended. The callers read success under two names, which are one state.
    /// </summary>
    public enum SyncResult
    {
        Ok,
        Failed,
        Cancelled,
        Successful = Ok,
    }

    /// <summary>
    /// Does the work of a task on the task's thread and returns whether it succeeded.
    /// </summary>
    public delegate bool AsyncTaskWorkCallback(AsyncTask task, object userState);

    /// <summary>
    /// Called once when a task completes.
    /// </summary>
    public delegate void SyncCompletedHandler(object sender, SyncCompletedEventArgs e);

    /// <summary>
    /// Called once when the save of one item completes.
    /// </summary>
    public delegate void SyncItemCompletedHandler(object sender, SyncItemCompletedEventArgs e);

    /// <summary>
    /// The result of a task and the user state that was given with it.
    /// </summary>
    public class SyncCompletedEventArgs : EventArgs
    {
        public SyncCompletedEventArgs(SyncResult result, object userState)
        {
            this.Result = result;
            this.UserState = userState;
        }

        public SyncResult Result { get; private set; }

        public object UserState { get; private set; }
    }

    /// <summary>
    /// The result of one item's save, with the item.
    /// </summary>
    public class SyncItemCompletedEventArgs : SyncCompletedEventArgs
    {
        public SyncItemCompletedEventArgs(SyncResult result, object userState, object item)
            : base(result, userState)
        {
            this.Item = item;
        }

        public object Item { get; private set; }
    }
}
