namespace ZALRELIN.Tasks
{
    /// <summary>
    /// What a host holds of a running or finished operation.
    /// </summary>
    public interface IAsyncTask
    {
        /// <summary>
        /// Runs the work on another thread; a task that was started or completed is left alone.
        /// </summary>
        void Start();

        /// <summary>
        /// Runs a task that was never started on the calling thread, otherwise blocks until the
        /// task completes. Returns whether it succeeded.
        /// </summary>
        bool WaitDone();

        /// <summary>
        /// Completes the task as cancelled and stops work that waits in Sleep.
        /// </summary>
        void Cancel();

        /// <summary>
        /// Progress in percent, 0 to 100.
        /// </summary>
        int Progress { get; }

        bool IsCompleted { get; }
    }
}
