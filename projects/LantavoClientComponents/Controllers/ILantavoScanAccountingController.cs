namespace De.Lantavo.Client.Common.Controllers
{
    using De.DorraRo.Model;

    /// <summary>
    /// Accounts the scans of a job.
    /// </summary>
    public interface ILantavoScanAccountingController
    {
        /// <summary>
        /// Accounts the scans of the job.
        /// </summary>
        void DoScanAccounting(LantavoJobItem jobItem);
    }
}
