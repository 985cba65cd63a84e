/*
 * Runs queued actions one at a time on background tasks. Enqueue adds under _queueLock, then under
 * _runLock launches a runner once Start has set _shouldRun; actions queued before Start wait. Run
 * holds _queueLock for the whole drain, so an Enqueue from another thread blocks until the drain
 * ends. Stop cancels the one token source made in the constructor, so runners started later are
 * cancelled and do not run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace FenvaVo.Utilities
{
    public class TaskQueueSynchronousRunner
    {
        private TaskQueue _taskQueue = new TaskQueue();
        private object _queueLock = new object();
        private object _runLock = new object();
        private bool _shouldRun;

        private Task _runner;
        private CancellationTokenSource _tokenSource;
        private CancellationToken _token;

        public TaskQueueSynchronousRunner()
        {
            this._tokenSource = new CancellationTokenSource();
            this._token = this._tokenSource.Token;
        }

        public void Enqueue(Action<object> action)
        {
            lock (this._queueLock)
            {
                this._taskQueue.Enqueue(action);
            }

            lock (this._runLock)
            {
                this.StartTaskIfNeeded();
            }
        }

        public void Start()
        {
            lock (this._runLock)
            {
                this._shouldRun = true;
                this.StartTaskIfNeeded();
            }
        }

        public void Stop()
        {
            lock (this._runLock)
            {
                this._tokenSource.Cancel();
                this._shouldRun = false;
            }
        }

        private void Run()
        {
            this._token.ThrowIfCancellationRequested();

            lock (this._queueLock)
            {
                while (!this._taskQueue.IsEmpty)
                {
                    this._token.ThrowIfCancellationRequested();

                    var task = this._taskQueue.DequeueAndStart();

                    // If an action throws, Wait throws AggregateException, which ends this drain
                    // and leaves the remaining actions queued.
                    task.Wait();
                }
            }
        }

        private void StartTaskIfNeeded()
        {
            if (this._shouldRun)
            {
                // As written this test is true for any status, so every call starts a new Run
                // task; those tasks take turns on _queueLock.
                if (this._runner == null || (this._runner.Status != TaskStatus.RanToCompletion || this._runner.Status != TaskStatus.Canceled))
                {
                    this._runner = Task.Factory.StartNew(this.Run, this._token);
                }
            }
        }
    }
}
