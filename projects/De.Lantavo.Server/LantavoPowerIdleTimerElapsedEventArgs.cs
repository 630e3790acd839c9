using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
    /// <summary>
    /// These are the event arguments for signalling the
    /// <see cref="ILantavoSessionBroker"/>/<see cref="LantavoSessionBroker"/>
    /// that a triggered idle timer elapsed.
    /// Informs of the resulting timed out state.
    /// </summary>
    public class LantavoPowerIdleTimerElapsedEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// The printer power state after the timeout.
        /// </summary>
        public LantavoPrinterPowerState PrinterPowerState { get; private set; }

        /// <summary>
        /// Timestamp of Server side timer elapse.
        /// </summary>
        public DateTime SignalTime { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Creates an instance of <see cref="LantavoPowerIdleTimerElapsedEventArgs"/>.
        /// </summary>
        /// <param name="printerPowerState">The printer power state after the timeout.</param>
        /// <param name="signalTime">Timestamp of Server side timer elapse.</param>
        public LantavoPowerIdleTimerElapsedEventArgs(LantavoPrinterPowerState printerPowerState, DateTime signalTime)
        {
            // Values are only set here. The private setters keep them unchanged for event
            // handlers.
            PrinterPowerState = printerPowerState;
            SignalTime = signalTime;
        }
        #endregion
    }
}
