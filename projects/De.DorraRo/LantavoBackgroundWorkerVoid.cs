namespace De.DorraRo
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Runs an operation without result on the thread pool and hands its effect (exception,
    /// cancellation) to a handler. The handler runs after the operation counts as ended, so it
    /// may start the next one.
    /// </summary>
    public sealed class LantavoBackgroundWorkerVoid<T>
    {
        private readonly object _syncRoot = new object();
        private readonly Action<LantavoBackgroundWorkerParameterVoid<T>> _doWork;
        private readonly Action<LantavoBackgroundWorkerEffectVoid<T>> _handleEffect;
        private LantavoBackgroundWorkerParameterVoid<T> _current;

        public LantavoBackgroundWorkerVoid(Action<LantavoBackgroundWorkerParameterVoid<T>> doWork, Action<LantavoBackgroundWorkerEffectVoid<T>> handleEffect)
        {
            this._doWork = doWork ?? throw new ArgumentNullException(nameof(doWork));
            this._handleEffect = handleEffect;
        }

        /// <summary>
        /// True while an operation runs.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                lock (this._syncRoot)
                {
                    return this._current != null;
                }
            }
        }

        /// <summary>
        /// Starts the operation; throws InvalidOperationException while another one runs.
        /// </summary>
        public void StartOperation(T argument)
        {
            var parameter = new LantavoBackgroundWorkerParameterVoid<T>(argument);
            lock (this._syncRoot)
            {
                if (this._current != null)
                {
                    throw new InvalidOperationException("The background worker is busy.");
                }

                this._current = parameter;
            }

            Task.Run(() => this.Run(parameter));
        }

        /// <summary>
        /// Asks the running operation to stop (it sees the request at its next check).
        /// </summary>
        public void RequestCancellation()
        {
            lock (this._syncRoot)
            {
                this._current?.RequestCancellation();
            }
        }

        private void Run(LantavoBackgroundWorkerParameterVoid<T> parameter)
        {
            Exception exception = null;
            try
            {
                this._doWork(parameter);
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            lock (this._syncRoot)
            {
                this._current = null;
            }

            try
            {
                this._handleEffect?.Invoke(new LantavoBackgroundWorkerEffectVoid<T>(parameter.Argument, exception, parameter.IsCancellationProcessed));
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "The effect handler of the background worker failed.");
            }
        }
    }
}
