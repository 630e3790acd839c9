namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Tells the listeners that the server interrupts the processing of a print job.
    /// </summary>
    public class LantavoPrintSetInterruptRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintSetInterruptRequestEventArgs"/> class.
        /// </summary>
        public LantavoPrintSetInterruptRequestEventArgs(long printJobId, LantavoCancelType cancelType)
        {
            this.PrintJobId = printJobId;
            this.CancelType = cancelType;
        }

        /// <summary>
        /// Gets the id of the print job.
        /// </summary>
        public long PrintJobId { get; }

        /// <summary>
        /// Gets why and how the job is interrupted.
        /// </summary>
        public LantavoCancelType CancelType { get; }
    }
}
