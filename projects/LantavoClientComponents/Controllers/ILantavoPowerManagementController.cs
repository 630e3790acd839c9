namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Keeps the power state of the printer and tells the server about user activity.
    /// </summary>
    public interface ILantavoPowerManagementController : ILantavoController, ILantavoServiceCallbackPowerManagement
    {
        /// <summary>
        /// Gets the power state of the printer.
        /// </summary>
        LantavoPrinterPowerState PrinterPowerState { get; }

        /// <summary>
        /// Records a user activity.
        /// </summary>
        void PowerSaveTimerReset();
    }
}
