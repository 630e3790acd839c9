using System;
using System.Threading;

namespace De.DorraRo
{
    /// <summary>
    /// Sets the mouse cursor to wait state. Resets the cursor when the last instance is disposed.
    /// To make it work include "using De.DorraRo;" in your code.
    /// </summary>
    public sealed class LantavoWaitCurser : IDisposable
    {
        /// <summary>
        /// Shared by all instances so the cursor in place before the first wait cursor comes back
        /// when the last one is disposed, even if they end in a different order.
        /// </summary>
        private static System.Windows.Input.Cursor _previousCursorStatic;
        private static int _objectCounterStatic;
        private readonly Action _disposeAction;
        private bool _disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoWaitCurser"/> class.
        /// </summary>
        public LantavoWaitCurser()
        {
            // Only the first live instance saves and replaces the cursor; nested instances only
            // raise the count, so they never save the wait cursor as the one to restore.
            if (Interlocked.Increment(ref _objectCounterStatic) == 1)
            {
                _previousCursorStatic = System.Windows.Input.Mouse.OverrideCursor;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoWaitCurser"/> class.
        /// </summary>
        /// <param name="constructAction">The construct action.</param>
        /// <param name="disposeAction">The dispose action.</param>
        public LantavoWaitCurser(Action constructAction, Action disposeAction)
        {
            if (Interlocked.Increment(ref _objectCounterStatic) == 1)
            {
                _previousCursorStatic = System.Windows.Input.Mouse.OverrideCursor;
                System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            }

            // The dispose action runs on Dispose; the construct action runs right away, after the
            // wait cursor is already showing.
            _disposeAction = disposeAction;

            if (constructAction != null)
            {
                try
                {
                    constructAction();
                }
                catch
                {
                    if (Interlocked.Decrement(ref _objectCounterStatic) == 0)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = _previousCursorStatic;
                    }

                    throw;
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (_disposeAction != null)
                    {
                        try
                        {
                            // An exception from the dispose action is only traced, so the counter
                            // is still decremented and the cursor still restored.
                            _disposeAction();
                        }
                        catch (Exception ex)
                        {
                            LantavoTracer.TraceException(ex);
                        }
                    }

                    // Only when the count drops back to zero is the saved cursor put back; the
                    // _disposed flag keeps a second Dispose from decrementing twice.
                    if (Interlocked.Decrement(ref _objectCounterStatic) == 0)
                    {
                        System.Windows.Input.Mouse.OverrideCursor = _previousCursorStatic;
                    }
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
