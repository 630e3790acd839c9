namespace De.DorraRo
{
    using System;

    /// <summary>
    /// The end of one operation of a <see cref="LantavoBackgroundWorkerVoid{T}"/>: its argument,
    /// the exception it threw (or null) and whether it stopped on a cancellation.
    /// </summary>
    public sealed class LantavoBackgroundWorkerEffectVoid<T>
    {
        internal LantavoBackgroundWorkerEffectVoid(T argument, Exception exception, bool isCancellationProcessed)
        {
            this.Argument = argument;
            this.Exception = exception;
            this.IsCancellationProcessed = isCancellationProcessed;
        }

        public T Argument { get; }

        public Exception Exception { get; }

        public bool IsCancellationProcessed { get; }
    }
}
