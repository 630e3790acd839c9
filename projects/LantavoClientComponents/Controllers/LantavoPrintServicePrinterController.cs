namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Windows.Threading;

    using Ninject;

    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Implementation of <see cref="ILantavoPrintServicePrinterController"/>
    /// </summary>
    public class LantavoPrintServicePrinterController : LantavoController, ILantavoPrintServicePrinterController
    {
        /// <summary>
        /// The printer state sending lock object
        /// </summary>
        private object _printerStateSendingLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPrintServicePrinterController"/> class.
        /// </summary>
        /// <param name="communicationContext">
        /// The communication context.
        /// </param>
        public LantavoPrintServicePrinterController(ILantavoCommunicationContext communicationContext)
            : base(communicationContext)
        {
            FinalizeConstructor(null, null, new LantavoTaskExecutionHelper[0]);
        }

        /// <summary>
        /// Occurs when the print service tells the client, that a virtual printer has been added.
        /// </summary>
        public event EventHandler<LantavoPrinterChangedEventArgs> PrinterAdded;

        /// <summary>
        /// Attaches the printer
        /// </summary>
        /// <param name="e">The custom event arguments</param>
        [LantavoTraceEntryExit]
        public void OnServiceAddPrinter(LantavoPrinterChangedEventArgs e)
        {
            // Raise is a helper from this codebase; the events are raised on the calling thread
            // without a dispatcher switch.
            this.PrinterAdded.Raise(this, e);
        }

        /// <summary>
        /// Occurs when the print service tells the client, that a virtual printer has been change.
        /// </summary>
        public event EventHandler<LantavoPrinterChangedEventArgs> PrinterUpdated;

        /// <summary>
        /// Updates the printer
        /// </summary>
        /// <param name="e">The custom event arguments</param>
        [LantavoTraceEntryExit]
        public void OnServiceUpdatePrinter(LantavoPrinterChangedEventArgs e)
        {
            this.PrinterUpdated.Raise(this, e);
        }

        /// <summary>
        /// Occurs when the print service tells the client, that a host shall execute a printer function
        /// (like clean, clean in deep, ect...).
        /// </summary>
        public event EventHandler<LantavoHostPrinterFunctionEventArgs> ExecuteHostPrinterFunctionRequested;

        /// <summary>
        /// Executes the printerHostFunction
        /// </summary>
        /// <param name="e">The custom event arguments</param>
        [LantavoTraceEntryExit]
        public void OnServiceExecuteHostPrinterFunction(LantavoHostPrinterFunctionEventArgs e)
        {
            this.ExecuteHostPrinterFunctionRequested.Raise(this, e);
        }

        /// <summary>
        /// Occurs when the print service tells the client, that a host shall reset a printer counter.
        /// </summary>
        public event EventHandler<LantavoHostPrinterResetCounterEventArgs> ExecuteHostPrinterResetCounterRequested;

        /// <summary>
        /// Executes the printer host counter reset
        /// </summary>
        /// <param name="e">The custom event arguments</param>
        [LantavoTraceEntryExit]
        public void OnServiceExecuteHostPrinterResetCounter(LantavoHostPrinterResetCounterEventArgs e)
        {
            this.ExecuteHostPrinterResetCounterRequested.Raise(this, e);
        }

        /// <summary>
        /// Occurs when the print service tells the client, that a virtual printer has been deleted.
        /// </summary>
        public event EventHandler<LantavoPrinterDeletedEventArgs> PrinterDeleted;

        /// <summary>
        /// Detaches the printer
        /// </summary>
        /// <param name="e">The custom event arguments</param>
        [LantavoTraceEntryExit]
        public void OnServiceDeletePrinter(LantavoPrinterDeletedEventArgs e)
        {
            this.PrinterDeleted.Raise(this, e);
        }

        /// <summary>
        /// The printer state was changed in the client application and is sent to the service to be
        /// distributed to all clients.
        /// </summary>
        /// <param name="printerId">The id of the printer to be informed.</param>
        /// <param name="printerState">The state of the printer.</param>
        [LantavoTraceEntryExit]
        public void PrinterStateInfoChanged(long printerId, LantavoPrinterStateInfo printerState)
        {
            // ensure the state is not manipulated during the deep clone!
            lock (this._printerStateSendingLock)
            {
                // set a cap
                int cap = 0;

                // no success to clone the printer info yet
                LantavoPrinterStateInfo clonedPrinterState = null;

                // DeepClone is tried up to 10 times while it returns null; afterwards cap holds
                // the number of tries, for example 1 when the first try succeeds.
                for (; cap < 10 && clonedPrinterState == null; cap++)
                {
                    clonedPrinterState = printerState.DeepClone();
                }

                // check if the cloning was successful (but trace only if a retry was required)
                if (clonedPrinterState != null)
                {
                    // A value of 1 means success on the first try, so only retries are traced.
                    if (cap > 1)
                    {
                        LantavoTracer.TraceInfo(
                        "required {0} attempts to successfully clone the printerState.", cap);
                    }

                    // send the clone to the service
                    CommunicationContext.Execute(
                        service => service.ServiceUpdatePrinterStateInfo(clonedPrinterState, printerId),
                        "service.ServiceUpdatePrinterStateInfo(clonedPrinterState, printerId)",
                        "PrinterStateInfoChanged");
                }
                else
                {
                    // indicate if the repeated cloning attempts still have been unsuccessful
                    LantavoTracer.TraceError(
                        "Although {0} attempts were made to clone the printerState, the cloning was not successful.",
                        cap);
                }
            }
        }
    }
}
