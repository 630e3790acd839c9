namespace De.DorraRo
{
    using System.Threading;

    /// <summary>
    /// What the work of a <see cref="LantavoBackgroundWorkerVoid{T}"/> gets: its argument and the
    /// cancellation request, which the work acknowledges by <see cref="CancellationProcessed"/>.
    /// </summary>
    public sealed class LantavoBackgroundWorkerParameterVoid<T>
    {
        private int _cancellationRequested;
        private int _cancellationProcessed;

        internal LantavoBackgroundWorkerParameterVoid(T argument)
        {
            this.Argument = argument;
        }

        public T Argument { get; }

        /// <summary>
        /// True when the cancellation was acknowledged.
        /// </summary>
        public bool IsCancellationProcessed
        {
            get { return Volatile.Read(ref this._cancellationProcessed) != 0; }
        }

        public bool IsCancellationRequested()
        {
            return Volatile.Read(ref this._cancellationRequested) != 0;
        }

        /// <summary>
        /// Acknowledges the cancellation: the work stops without finishing.
        /// </summary>
        public void CancellationProcessed()
        {
            Volatile.Write(ref this._cancellationProcessed, 1);
        }

        internal void RequestCancellation()
        {
            Volatile.Write(ref this._cancellationRequested, 1);
        }
    }
}
