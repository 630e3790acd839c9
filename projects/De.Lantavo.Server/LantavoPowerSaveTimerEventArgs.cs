using System;
using Microsoft.Win32;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Tells that a power save timer ended: whether it elapsed or was cancelled, and for which
    /// power mode it ran.
    /// </summary>
    public class LantavoPowerSaveTimerEventArgs : EventArgs
    {
        public LantavoPowerSaveTimerEventArgs(PowerModes powerMode, bool result)
        {
            this.PowerMode = powerMode;
            this.Result = result;
        }

        public PowerModes PowerMode { get; private set; }

        /// <summary>
        /// True when the timer elapsed, false when it was cancelled.
        /// </summary>
        public bool Result { get; private set; }
    }
}
