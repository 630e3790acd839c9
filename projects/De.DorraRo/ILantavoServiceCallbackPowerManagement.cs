/*
 * Mirrors the power callbacks: a last-activity time query and a one-way state change.
 */
using System;

namespace De.DorraRo
{
    public interface ILantavoServiceCallbackPowerManagement
    {
        DateTime ServiceCallbackRequestLastActivityDateTime();
        void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState powerSaveType);
    }
}
