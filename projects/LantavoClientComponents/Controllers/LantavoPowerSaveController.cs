namespace De.Lantavo.Client.Common.Controllers
{
    using System;

    using Microsoft.Win32;

    using Ninject;

    using De.DorraRo;
    using De.DorraRo.Model;

    /// <summary>
    /// Implementation of <see cref="ILantavoPowerManagementController"/>
    /// </summary>
    public class LantavoPowerSaveController : LantavoController, ILantavoPowerManagementController
    {
        /// <summary>
        /// The connection controller instance.
        /// </summary>
        private readonly ILantavoConnectionController _connectionController;

        /// <summary>
        /// The time of the last successful action since the last reset of the print queue idle timer.
        /// </summary>
        private DateTime _idleTimerLastActionLocalDateTime;

        /// <summary>
        /// Holds the printer power state which was requested.
        /// </summary>
        private LantavoPrinterPowerState _printerPowerStateRequested = LantavoPrinterPowerState.Unknown;

        /// <summary>
        /// Holds a value indicating whether the power save timer is in need to be reset after loggin on. 
        /// </summary>
        private bool _recallPowerSaveTimerResetAfterLogOn;

        /// <summary>
        /// Private easy used member for holding the actual printer power state.
        /// </summary>
        private LantavoPrinterPowerState _printerPowerState;

        /// <summary>
        /// Gets or sets a value indicating the actual printer power state
        /// </summary>
        /// <value>The actual printer power state.</value>
        public LantavoPrinterPowerState PrinterPowerState
        {
            get
            {
                return _printerPowerState;
            }
            private set
            {
                if (_printerPowerState != value)
                {
                    _printerPowerState = value;
                    OnPropertyChanged("PrinterPowerState");
                }
            }
        }

        /// <summary>
        /// An object which serves as a lock for the power save timer.
        /// </summary>
        private readonly object _lockTimer = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPowerSaveController"/> class.
        /// </summary>
        /// <param name="communicationContext">
        /// The communication context.
        /// </param>
        /// <param name="changesManager">
        /// The changes manager.
        /// </param>
        /// <param name="connectionController">
        /// The connection controller.
        /// </param>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoPowerSaveController(
            ILantavoCommunicationContext communicationContext,
            ILantavoChangesManager changesManager,
            ILantavoConnectionController connectionController)
            : base(communicationContext, changesManager, connectionController)
        {
            if (connectionController == null)
            {
                throw new ArgumentNullException("connectionController");
            }

            _connectionController = connectionController;
            // All four handlers subscribe for the lifetime of the instance; none of them is ever
            // unsubscribed in this class.
            _connectionController.LogOnSuccessful += ConnectionController_LogOnSuccessful;
            _connectionController.LogOnFailed += ConnectionController_LogOnFailed;
            _connectionController.LogOffSuccessful += ConnectionController_LogOffSuccessful;
            _connectionController.LogOffFailed += ConnectionController_LogOffFailed;

            // SystemEvents is static, so this subscription keeps the instance reachable for as
            // long as the process runs.
            SystemEvents.TimeChanged += SystemEvents_TimeChanged;
            // MinValue means no activity since start, and
            // ServiceCallbackRequestLastActivityDateTime passes it through unconverted.
            _idleTimerLastActionLocalDateTime = DateTime.MinValue;

            FinalizeConstructor(null, null, new LantavoTaskExecutionHelper[0]);
        }

        /// <summary>
        /// Managed the event of failed log on.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [LantavoTraceEntryExit]
        private void ConnectionController_LogOnFailed(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log on failed");
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Managed the event of failed log off.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [LantavoTraceEntryExit]
        private void ConnectionController_LogOffFailed(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log off failed");

                lock (_lockTimer)
                {
                    // After a failed log off the real printer state cannot be trusted, so the next
                    // reset will ask the server again.
                    PrinterPowerState = LantavoPrinterPowerState.Unknown;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Managed the event of successful log off.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [LantavoTraceEntryExit]
        private void ConnectionController_LogOffSuccessful(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log off successful");

                lock (_lockTimer)
                {
                    // Once logged off the state is unknown, so the next reset while logged on asks
                    // the server for it.
                    PrinterPowerState = LantavoPrinterPowerState.Unknown;
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Managed the event of successful log on and gets the printer power state from the service. 
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [LantavoTraceEntryExit]
        private void ConnectionController_LogOnSuccessful(object sender, LantavoLogOnSuccessfulEventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("log on successful");
                lock (_lockTimer)
                {
                    // The state is read from the server first so that the pending reset below
                    // works with a known state instead of Unknown.
                    PrinterPowerState = ServiceGetPrinterPowerState();
                    // A reset requested while logged off is replayed here; the flag is never
                    // cleared in this class, so every later log on also triggers a reset.
                    if (_recallPowerSaveTimerResetAfterLogOn)
                    {
                        PowerSaveTimerResetInternal();
                    }
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Managed the event of a time chnage via the system events for the client. 
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The event arguments.
        /// </param>
        [LantavoTraceEntryExit]
        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            try
            {
                LantavoTracer.TraceInfo("A system time changed event has been received. Hence, we will reset the idle timer.");
                // A clock change breaks the stored local activity time, so the timer is reset to
                // the new current time.
                lock (_lockTimer)
                {
                    PowerSaveTimerResetInternal();
                }
            }
            catch (Exception exception)
            {
                LantavoTracer.TraceException(exception);
            }
        }

        /// <summary>
        /// Resets the printer idle timer.
        /// </summary>
        public void PowerSaveTimerReset()
        {
            lock (_lockTimer)
            {
                PowerSaveTimerResetInternal();
            }
        }

        /// <summary>
        /// Returns the last action (local) time from the client to the service since the last reset of the print queue timer..
        /// </summary>
        /// <returns>The last activity time as a UTC value
        /// If the last activity time is minimum DateTime value, the method returns this value.</returns>
        [LantavoTraceEntryExit]
        public DateTime ServiceCallbackRequestLastActivityDateTime()
        {
            DateTime dt;
            lock (_lockTimer)
            {
                // The time is kept as local time and converted only when reported; MinValue is
                // returned as it is, because converting it could shift it before MinValue.
                dt = (_idleTimerLastActionLocalDateTime > DateTime.MinValue) ? _idleTimerLastActionLocalDateTime.ToUniversalTime() : DateTime.MinValue;
                LantavoTracer.TraceInfo("LastActionTime=" + dt.ToString());
            }

            return dt;
        }

        /// <summary>
        /// The service informs the client, that the printer state has been changed via another client. 
        /// Hence, the client shall revaluate the current printer power state.
        /// </summary>
        /// <param name="printerPowerState">The new printer power state.</param>
        [LantavoTraceEntryExit]
        public void ServiceCallbackPrinterPowerStateChanged(LantavoPrinterPowerState printerPowerState)
        {
            lock (_lockTimer)
            {
                LantavoTracer.TraceInfo("Change power state from {0} to {1} (callback from server)", this.PrinterPowerState, printerPowerState);
                this.PrinterPowerState = printerPowerState;
                // Once the printer is asleep or its state is unknown, the pending wake request is
                // cleared, so the next reset may send a new one.
                if (this.PrinterPowerState == LantavoPrinterPowerState.PowerSaveMode || this.PrinterPowerState == LantavoPrinterPowerState.Unknown)
                {
                    _printerPowerStateRequested = LantavoPrinterPowerState.Unknown;
                }
            }
        }

        /// <summary>
        /// Gets the printer power state from the service
        /// </summary>
        /// <returns>The requested printer power state</returns>
        private LantavoPrinterPowerState ServiceGetPrinterPowerState()
        {
            LantavoPrinterPowerState state = this.CommunicationContext.Execute(
                service => service.ServiceGetPrinterPowerState(), 
                "service.ServiceGetPrinterPowerState()", 
                "ServiceGetPrinterPowerState");
            LantavoTracer.TraceInfo("Current power state is {0}.", state);
            return state;
        }

        /// <summary>
        /// Request printer power state change from the service
        /// </summary>
        /// <param name="printerPowerState">The power state requested by the client.</param>
        private void ServiceChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
        {
            this.CommunicationContext.Execute(
                service => service.ServiceChangePrinterPowerStateRequest(printerPowerState), 
                "service.ServiceChangePrinterPowerStateRequest(_printerPowerStateRequested)", 
                "ServiceChangePrinterPowerStateRequest");
            LantavoTracer.TraceInfo("Requested power state change to {0}.", printerPowerState);
        }

        /// <summary>
        /// Resets the printer idle timer
        /// <remarks>not thread-safe, because must be locked before while using!</remarks>
        /// </summary>

        private void PowerSaveTimerResetInternal()
        {
            // The activity time is updated even when logged off, so the server sees the real last
            // activity once it asks.
            _idleTimerLastActionLocalDateTime = DateTime.Now;
            try
            {
                if (_connectionController.IsLoggedOn)
                {                    
                    // Unknown right after log off or failure is resolved by asking the server
                    // before deciding whether to wake the printer.
                    if (PrinterPowerState == LantavoPrinterPowerState.Unknown)
                    {
                        PrinterPowerState = ServiceGetPrinterPowerState();
                        LantavoTracer.TraceInfo("Because the printer power state was unknown, the server was called for an update. New power state is {0}.", PrinterPowerState);
                    }

                    // Only one wake request is sent until the server reports PowerSaveMode or
                    // Unknown again, so repeated activity does not flood the service.
                    if ((PrinterPowerState == LantavoPrinterPowerState.PowerSaveMode || PrinterPowerState == LantavoPrinterPowerState.Unknown) && _printerPowerStateRequested == LantavoPrinterPowerState.Unknown)
                    {
                        _printerPowerStateRequested = LantavoPrinterPowerState.Normal;
                        ServiceChangePrinterPowerStateRequest(_printerPowerStateRequested);
                    }
                }
                else
                {
                    LantavoTracer.TraceInfo("Power save timer not yet reset, because the client is not logged in.");
                    _recallPowerSaveTimerResetAfterLogOn = true;
                }
            }
            catch (System.InvalidOperationException ioe)
            {
                LantavoTracer.TraceException(ioe);
            }
        }
    }
}
