namespace De.DorraRo
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// A timer that runs an asynchronous action after dueTime and then every period (milliseconds);
    /// a run does not start while the previous one is still running. Stop cancels the running action.
    /// </summary>
    public sealed class LantavoTimer : IDisposable
    {
        private readonly object _syncRoot = new object();
        private readonly int _dueTime;
        private readonly int _period;
        private readonly Func<CancellationToken, Task> _timerAction;
        private Timer _timer;
        private CancellationTokenSource _cancellation;
        private int _busy;
        private long _iterationNumber;

        public LantavoTimer(string name, int dueTime, int period, bool startImmediately, Func<CancellationToken, Task> timerAction)
        {
            this.Name = name;
            this._dueTime = dueTime;
            this._period = period;
            this._timerAction = timerAction ?? throw new ArgumentNullException(nameof(timerAction));
            if (startImmediately)
            {
                this.Start();
            }
        }

        public string Name { get; }

        /// <summary>
        /// Gets the number of the current run of the timer action since the last start (1 for the first run).
        /// </summary>
        public long IterationNumber
        {
            get { return Interlocked.Read(ref this._iterationNumber); }
        }

        /// <summary>
        /// True between Start and Stop.
        /// </summary>

        public bool IsRunning
        {
            get { return this._timer != null; }
        }

        public bool Start()
        {
            lock (this._syncRoot)
            {
                if (this._timer != null)
                {
                    return false;
                }

                this._iterationNumber = 0;
                this._cancellation = new CancellationTokenSource();
                this._timer = new Timer(this.OnTick, this._cancellation.Token, this._dueTime, this._period > 0 ? this._period : Timeout.Infinite);
                return true;
            }
        }

        public void Stop()
        {
            lock (this._syncRoot)
            {
                this._timer?.Dispose();
                this._timer = null;
                this._cancellation?.Cancel();
                this._cancellation = null;
            }
        }

        public void Dispose()
        {
            this.Stop();
        }

        private async void OnTick(object state)
        {
            var token = (CancellationToken)state;
            if (token.IsCancellationRequested || Interlocked.Exchange(ref this._busy, 1) == 1)
            {
                return;
            }

            Interlocked.Increment(ref this._iterationNumber);
            try
            {
                await this._timerAction(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Timer '{0}' failed.", this.Name);
            }
            finally
            {
                Interlocked.Exchange(ref this._busy, 0);
            }
        }
    }
}
