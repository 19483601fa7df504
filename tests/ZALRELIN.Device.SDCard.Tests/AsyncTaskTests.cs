/*
 * Checks the task base the device code builds on. Waiting on an unstarted task runs it inline, and
 * only the first completion counts. Cancelling a file read that is still waiting for its file ends
 * it promptly with a Cancelled result.
 */
using System.Diagnostics;
using System.IO;
using System.Threading;
using ZALRELIN.Tasks;
using Xunit;
using ZALRELIN.Device.SDCard;

namespace ZALRELIN.Device.SDCard.Tests
{
    public class AsyncTaskTests
    {
        /// <summary>
        /// Completes from "outside" while its work still runs, as the scan does from the engine's
        /// callback, then returns the opposite result.
        /// </summary>
        private class EarlyCompletedTask : AsyncTask
        {
            public EarlyCompletedTask(SyncCompletedHandler completed)
                : base(completed, null)
            {
            }

            /// <summary>
            /// Both FireCompleted calls and the return value come from inside the work. The test
            /// below expects only the first call, with false, to reach the handler and decide the
            /// outcome.
            /// </summary>
            protected override bool OnWork(object workUserState)
            {
                this.FireCompleted(false);
                this.FireCompleted(true);
                return true;
            }
        }

        [Fact]
        public void WaitDoneRunsAnUnstartedTaskOnTheCallingThread()
        {
            int workThread = -1;
            SyncResult result = SyncResult.Cancelled;
            // The work returns its user state, true, so the expected result is Ok.
            AsyncTask task = new AsyncTask((t, s) => { workThread = Thread.CurrentThread.ManagedThreadId; return (bool)s; }, true,
                                           (sender, e) => result = e.Result, null);

            // No Start call is made, so WaitDone itself has to run the work, and it does so on the
            // test thread.
            Assert.True(task.WaitDone());
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, workThread);
            Assert.Equal(SyncResult.Ok, result);
        }

        [Fact]
        public void FireCompletedCompletesOnceAndCallsTheHandlerOnce()
        {
            int calls = 0;
            SyncResult result = SyncResult.Ok;
            EarlyCompletedTask task = new EarlyCompletedTask((sender, e) => { calls++; result = e.Result; });

            task.Start();

            Assert.False(task.WaitDone());
            Assert.Equal(1, calls);
            Assert.Equal(SyncResult.Failed, result);
        }

        [Fact]
        public void CancelEndsAReadThatPollsForAFileThatNeverArrives()
        {
            // Nothing is ever written under the scan save path, so the read is left waiting for
            // its file "1".
            SDCardDevice device = TestSupport.OpenDevice(TestSupport.NewFolder("card"), ScanRecoverType.DeleteScan);
            ScanMedia media = TestSupport.Media("1.jpg", File_Type.File_Photo, 5000, "a.jpg");
            SyncResult result = SyncResult.Ok;
            ReadFileTask task = new ReadFileTask(media, device, Path.Combine(device.ScanSavePath, "1"), new MemoryConsumer(),
                                                 (sender, e) => result = e.Result, null);
            task.Start();
            // Gives the read time to begin waiting before it is cancelled.
            Thread.Sleep(200);

            Stopwatch watch = Stopwatch.StartNew();
            task.Cancel();

            Assert.False(task.WaitDone());
            Assert.Equal(SyncResult.Cancelled, result);
            // Five seconds bounds how long cancelling may take to end the wait.
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }
    }
}
