using System;
using System.Diagnostics;
using System.Threading;
using ZALRELIN.Device;

namespace ZALRELIN.Tasks
{
    /// <summary>
    /// A unit of work that runs on its own thread, or on the caller's when it is waited for before
    /// it was started, and completes exactly once with success, failure or cancellation.
    /// </summary>
    public class AsyncTask : IAsyncTask, IAsyncTaskExecution
    {
        private AsyncTaskWorkCallback work;
        private object workUserState;
        private SyncCompletedHandler completed;
        private object userState;
        private readonly object lockObj = new object();
        private readonly ManualResetEvent doneEvent = new ManualResetEvent(false);
        private readonly ManualResetEvent cancelEvent = new ManualResetEvent(false);
        private bool isStarted;
        private bool isCompleted;
        private bool isCancelled;
        private bool result;
        private int progress;

        public AsyncTask(AsyncTaskWorkCallback work, object workUserState, SyncCompletedHandler completed, object userState)
        {
            this.work = work;
            this.workUserState = workUserState;
            this.completed = completed;
            this.userState = userState;
        }

        protected AsyncTask(SyncCompletedHandler completed, object userState)
            : this(null, null, completed, userState)
        {
        }

        protected AsyncTask()
            : this(null, null, null, null)
        {
        }

        /// <summary>
        /// The work itself; by default the callback given to the constructor.
        /// </summary>
        protected virtual bool OnWork(object workUserState)
        {
            return this.work != null && this.work(this, workUserState);
        }

        public void Start()
        {
            if (this.TryBegin())
            {
                Thread thread = new Thread(this.Run);
                thread.IsBackground = true;
                thread.Start();
            }
        }

        public bool WaitDone()
        {
            if (this.TryBegin())
            {
                this.Run();
            }
            else
            {
                this.doneEvent.WaitOne();
            }
            return this.result;
        }

        public virtual void Cancel()
        {
            this.isCancelled = true;
            this.cancelEvent.Set();
            this.Complete(SyncResult.Cancelled);
        }

        /// <summary>
        /// Marks the task started; false when it already was.
        /// </summary>
        private bool TryBegin()
        {
            lock (this.lockObj)
            {
                if (this.isStarted || this.isCompleted)
                {
                    return false;
                }
                this.isStarted = true;
                return true;
            }
        }

        private void Run()
        {
            bool workResult = false;
            try
            {
                workResult = this.OnWork(this.workUserState);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Trace.WriteLine("[AsyncTask] - work failed: " + e);
            }
            this.FireCompleted(workResult);
        }

        /// <summary>
        /// Completes the task with the result; once completed, later calls do nothing.
        /// </summary>
        protected void FireCompleted(bool result)
        {
            this.Complete(result ? SyncResult.Ok : SyncResult.Failed);
        }

        private void Complete(SyncResult syncResult)
        {
            lock (this.lockObj)
            {
                if (this.isCompleted)
                {
                    return;
                }
                this.isCompleted = true;
                this.result = syncResult == SyncResult.Ok;
            }
            try
            {
                this.OnCompleted(new SyncCompletedEventArgs(syncResult, this.userState));
            }
            finally
            {
                this.doneEvent.Set();
            }
        }

        /// <summary>
        /// Calls the completed handler; runs before waiters are released.
        /// </summary>
        protected virtual void OnCompleted(SyncCompletedEventArgs e)
        {
            if (this.completed != null)
            {
                this.completed(this, e);
            }
        }

        /// <summary>
        /// Pauses the work; once the task is cancelled it ends the work by throwing.
        /// </summary>
        protected void Sleep(int milliseconds)
        {
            this.cancelEvent.WaitOne(milliseconds);
            if (this.isCancelled)
            {
                throw new OperationCanceledException();
            }
        }

        protected void OnProgress(int percent)
        {
            this.progress = Math.Max(0, Math.Min(100, percent));
        }

        /// <summary>
        /// Runs a child task to its end inside this one and returns its result.
        /// </summary>
        public bool ExecuteTask(AsyncTask child)
        {
            return child.WaitDone();
        }

        /// <summary>
        /// Runs a child task to its end; this task's progress then advances by the weight.
        /// </summary>
        public bool ExecuteTask(AsyncTask child, int weight)
        {
            bool childResult = child.WaitDone();
            this.OnProgress(this.progress + weight);
            return childResult;
        }

        public int Progress
        {
            get { return this.progress; }
        }

        public bool IsCompleted
        {
            get { return this.isCompleted; }
        }
    }
}
