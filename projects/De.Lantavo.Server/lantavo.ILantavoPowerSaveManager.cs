/*
 * Contract for the printer's power state, fed by Microsoft.Win32.PowerModes changes, explicit
 * state-change requests and last-activity timestamps.
 */
using System;
using De.DorraRo;
using Microsoft.Win32;

namespace De.Lantavo.Server
{
    public interface ILantavoPowerSaveManager
    {
        LantavoPrinterPowerState PrinterPowerState { get; }
        void Initialize();
        void InformPowerModeChanged(PowerModes mode);
        [Obsolete("Not used anywhere")]
        void PowerSaveTimerReset();
        void ChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState);
        void SetLastActivityDateTime(DateTime lastActivityDateTime);
    }
}
