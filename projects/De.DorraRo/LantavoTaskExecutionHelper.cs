namespace De.DorraRo
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs one worker at a time: a run requested while the worker runs makes it run once more
    /// afterwards (requests in the meantime are combined into that one run).
    /// </summary>
    public class LantavoTaskExecutionHelper
    {
        private readonly object _syncRoot = new object();
        private Func<Task> _worker;
        private Task _running;
        private bool _runAgain;

        public LantavoTaskExecutionHelper(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// The name (for traces).
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Sets the worker; returns this helper.
        /// </summary>
        public LantavoTaskExecutionHelper SetWorker(Func<Task> worker)
        {
            this._worker = worker ?? throw new ArgumentNullException(nameof(worker));
            return this;
        }

        /// <summary>
        /// Requests a run of the worker; the task ends when the worker has run after this request.
        /// </summary>
        public Task RunAsync()
        {
            lock (this._syncRoot)
            {
                if (this._running != null)
                {
                    this._runAgain = true;
                    return this._running;
                }

                this._running = Task.Run(this.RunWorkerAsync);
                return this._running;
            }
        }

        private async Task RunWorkerAsync()
        {
            while (true)
            {
                try
                {
                    await this._worker().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    LantavoTracer.TraceException(ex, "Worker of '{0}' failed.", this.Name);
                }

                lock (this._syncRoot)
                {
                    if (!this._runAgain)
                    {
                        this._running = null;
                        return;
                    }

                    this._runAgain = false;
                }
            }
        }
    }
}
