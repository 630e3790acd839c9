/*
 * Drives the host printer's power state (Idle, Warm, Cold) and, when conditions allow, suspends
 * the whole controller. Two helper timers raise the events that start this: an up/down timer, and
 * an idle timer that asks GetLatestClientActivityDateTime for the latest activity. Job, session,
 * target, setting and system events feed those timers or request power changes. Every state
 * request goes through DoSetPowerState, which arms a 10 s check that re-sends the request until
 * the printer reports the intended state. Cold requests and client log-offs arm a 30 s one-shot
 * timer whose callback decides whether to suspend. Shared fields are guarded by _lockTimer, and
 * the public methods need Initialize to have run and Dispose not to have run.
 */
using Microsoft.Win32;
using Ninject;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{

	/// <summary>
	/// The constructor subscribes to all event sources but arms no timer. Initialize must be called
	/// exactly once before the public methods, which throw InvalidOperationException before it and
	/// ObjectDisposedException after Dispose.
	/// </summary>
	public sealed class LantavoPowerSaveManager : ILantavoPowerSaveManager, IDisposable
	{

		#region Consts

		/// <summary>
		/// Time interval between power state must have reached by a warm-up or cold-sleep command and when
		/// we have to assume that the printer did not really begin the power change.
		/// </summary>
		private const int POWER_CHANGE_RETRY_INTERVAL = 10000;

		/// <summary>
		/// The activity states that indicate that the printer is not idle.
		/// </summary>
		private const LantavoPrinterActivities PRINTER_ACTIVITIES_INDICATING_NOT_IDLE = LantavoPrinterActivities.InputSlot | LantavoPrinterActivities.DataInput | LantavoPrinterActivities.MechanicalProcess;

		#endregion

		/// <summary>
		/// Set only by Initialize and never cleared; a second Initialize call throws.
		/// </summary>
		private bool _initialized;

		# region Parameters and Variables

		readonly ILantavoSettingManager _settingManager;
		readonly ILantavoCallbackManager _callbackManager;
		readonly ILantavoJobManager _jobManager;
		readonly ILantavoSessionManager _sessionManager;
		readonly ILantavoTargetManager _targetManager;

		/// <summary>
		/// Registered host printer whose state PropertyChanged event this instance is subscribed
		/// to; may be null.
		/// </summary>
		private LantavoInstalledPrinter _hostPrinter;
		/// <summary>
		/// Error set seen at the last CheckPrinterState call, used to detect the change from some
		/// errors to none.
		/// </summary>
		private LantavoPrinterErrors _hostPrinterErrors;

		private readonly LantavoPowerSaveSetting _powerSaveSetting;

		private readonly LantavoPowerUpDownTimer _powerUpDownTimer;
		private readonly LantavoPowerIdleTimer _powerIdleTimer;

		/// <summary>
		/// Cached enabled flags for the two timer types. UpdateUpDownTimer and UpdateIdleTimer
		/// restart a timer only when the setting differs from the cache. Both start false, so
		/// Initialize starts whichever types are enabled.
		/// </summary>
		private bool _upDownTimerActive;
		private bool _idleTimerActive;

		/// <summary>
		/// Guards the power state, the intended state, the suspend flag and the client flag; nearly
		/// every handler and timer callback takes it first.
		/// </summary>
		private readonly object _lockTimer = new object();
		/// <summary>
		/// Refreshed only by the log-on and log-off handlers, so it stays false until the first
		/// such event.
		/// </summary>
		private bool _anyRemoteClientsAreLoggedOn;

		private readonly LantavoPrinterPowerStateSubManager _printerPowerStateSubManager;

		/// <summary>
		/// Both timers are created disarmed (Timeout.Infinite) and only fire once per Change call.
		/// </summary>
		private readonly Timer _timerToDelaySuspend;
		private readonly Timer _timerToWakeUpPrinter;

		/// <summary>
		/// Target of the last DoSetPowerState call; None means no change is pending verification.
		/// </summary>
		private LantavoPrinterPowerState _intendedPowerState;

		/// <summary>
		/// One-shot timer that calls CheckPowerStateChangeDoneCallback POWER_CHANGE_RETRY_INTERVAL
		/// after each request.
		/// </summary>
		private readonly Timer _powerStateChangeTimer;
		/// <summary>
		/// Set when the up/down timer reports StatusChange (cold). Cleared on resume, on a time
		/// change, on a non-delayed up/down restart and just before suspending.
		/// </summary>
		private bool _upDownTimerRequestSuspendState;
		/// <summary>
		/// Used only with Monitor.TryEnter, so time-change notifications that overlap are dropped
		/// instead of queued.
		/// </summary>
		private readonly object _timeChangedHelperMonitor = new object();

		/// <summary>
		/// True if the object has been disposed.
		/// </summary>
		private bool _disposed;

		public LantavoPrinterPowerState PrinterPowerState
		{
			get
			{
				// Read under _lockTimer so callers never see the state while a handler is in the
				// middle of changing it.
				lock (_lockTimer)
				{
					return _printerPowerStateSubManager.PrinterPowerState;
				}
			}
		}

		public bool Initialized
		{
			get
			{
				return _initialized;
			}
		}

		#endregion

		#region Construction

		[Inject]
		[LantavoTraceEntryExit]
		public LantavoPowerSaveManager(ILantavoSettingManager settingManager, ILantavoCallbackManager callbackManager, ILantavoTargetManager targetManager, ILantavoJobManager jobManager, ILantavoSessionManager sessionManager) 
		{
			if (settingManager == null)
			{
				throw new ArgumentNullException("settingManager");
			}

			if (callbackManager == null)
			{
				throw new ArgumentNullException("callbackManager");
			}

			if (targetManager == null)
			{
				throw new ArgumentNullException("targetManager");
			}

			if (jobManager == null)
			{
				throw new ArgumentNullException("jobManager");
			}

			if (sessionManager == null)
			{
				throw new ArgumentNullException("sessionManager");
			}

			_settingManager = settingManager;
			_callbackManager = callbackManager;
			_jobManager = jobManager;
			_sessionManager = sessionManager;
			_targetManager = targetManager;

			_targetManager.TargetChanged += TargetManager_TargetChanged;
			_targetManager.WakeUpPrinterNeeded += TargetManager_WakeUpPrinterNeeded;

			// Runs before _printerPowerStateSubManager and _powerIdleTimer exist.
			// CheckPrinterState's null-conditional access then yields a comparison that is false,
			// so the Warm-to-Idle branch that would touch the idle timer cannot run.
			RegisterPrinter(_targetManager.HostPrinter);

			_printerPowerStateSubManager = new LantavoPrinterPowerStateSubManager(targetManager, callbackManager);

			_powerSaveSetting = _settingManager.ServerSetting.SystemSetting.PowerSaveSetting;

			_powerUpDownTimer = new LantavoPowerUpDownTimer(_powerSaveSetting.PowerSaveUpDownSetting);

			// Per-state timeouts handed to the idle timer: 5 minutes for Warm and 30 minutes for
			// Cold.
			var timeouts = new Dictionary<LantavoPrinterPowerState, TimeSpan>
			{
				{ LantavoPrinterPowerState.Warm, new TimeSpan(0, 5, 0) },
				{ LantavoPrinterPowerState.Cold, new TimeSpan(0, 30, 0) }
			};

			// Passed as a delegate so the idle timer queries client activity each time it needs
			// it, not once at construction.
			_powerIdleTimer = new LantavoPowerIdleTimer(_powerSaveSetting, timeouts, () => GetLatestClientActivityDateTime());

			_timerToDelaySuspend = new Timer(TrySuspendStateTimerCallback, null, Timeout.Infinite, Timeout.Infinite);
			_powerStateChangeTimer = new Timer(CheckPowerStateChangeDoneCallback, null, Timeout.Infinite, Timeout.Infinite);
			_timerToWakeUpPrinter = new Timer(WakeUpPrinterCallback, null, Timeout.Infinite, Timeout.Infinite);

			_powerSaveSetting.PropertyChanged += PowerSaveSetting_PropertyChanged;

			_powerUpDownTimer.UpDownTimerElapsedEvent += PowerUpDownTimer_UpDownTimerElapsedEvent;
			_powerIdleTimer.IdleTimerElapsedEvent += PowerIdleTimer_IdleTimerElapsedEvent;

			_jobManager.PendingJobsCollectionChanged += JobManager_PendingJobsCollectionChanged;
			_jobManager.PendingJobsChanged += JobManager_PendingJobsChanged;
			_sessionManager.ClientLogOn += SessionManager_ClientLogOn;
			_sessionManager.ClientLogOff += SessionManager_ClientLogOff;

			// SystemEvents is static, so these subscriptions keep this instance reachable until
			// Dispose removes them.
			SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
			SystemEvents.TimeChanged += SystemEvents_TimeChanged;

			_settingManager.ServerTimeChanged += SettingManager_ServerTimeChanged;
		}

		#endregion

		#region Public

		/// <summary>
		/// Initializes the instance.
		/// </summary>
		[LantavoTraceEntryExit]
		public void Initialize()
		{
			if (_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
			}

			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			// Because both active flags start false, UpdateTimer(false) calls
			// RestartEventTimer(true) and RestartIdleTimer(true) for each enabled type and clears
			// the up/down suspend flag.
			lock (_lockTimer)
			{
				_initialized = true;

				// Initialize and update power manager and timer state.
				_printerPowerStateSubManager.Initialize();

				UpdateTimer(false);
			}
		}

		/// <summary>
		/// Resets the power save timer.
		/// </summary>
		[LantavoTraceEntryExit]
		[Obsolete("Not used anywhere")]
		public void PowerSaveTimerReset()
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			lock (_lockTimer)
			{
				_powerIdleTimer.RestartIdleTimer(_printerPowerStateSubManager.PrinterPowerState);
			}
		}

		/// <summary>
		/// Informs the power save manager that a power state change occurred.
		/// </summary>
		/// <param name="mode">The mode.</param>
		[LantavoTraceEntryExit]
		public void InformPowerModeChanged(PowerModes mode)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			lock (_lockTimer)
			{
				HandlePowerModeChangedInternal(mode);
			}
		}

		/// <summary>
		/// Request power state change in the printer
		/// </summary>
		/// <param name="printerPowerState">The printer power state (warm up, cold sleep).</param>
		[LantavoTraceEntryExit]
		public void ChangePrinterPowerStateRequest(LantavoPrinterPowerState printerPowerState)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			LantavoTracer.TraceInfo("Requesting power state change to {0}", printerPowerState);
			lock (_lockTimer)
			{
				// The idle timer is restarted for the requested state so its next timeout counts
				// from this explicit request.
				DoSetPowerState(printerPowerState);
				_powerIdleTimer.RestartIdleTimer(printerPowerState);
			}
		}

		/// <summary>
		/// Sets the last activity date time.
		/// </summary>
		/// <param name="lastActivityDateTime">The last activity date time.</param>
		[LantavoTraceEntryExit]
		public void SetLastActivityDateTime(DateTime lastActivityDateTime)
		{
			if (!_initialized)
			{
				throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
			}

			if (_disposed)
			{
				throw new ObjectDisposedException(GetType().FullName);
			}

			lock (_lockTimer)
			{
				_powerIdleTimer.LastActivityDateTime = lastActivityDateTime;
			}
		}

		#endregion

		#region ForJob

		#region PowerState

		/// <summary>
		/// Caller must hold _lockTimer. Records the intention, sends it to the sub-manager, then
		/// re-arms the 10 s verification timer, so the retry loop in
		/// CheckPowerStateChangeDoneCallback keeps going until the state matches.
		/// </summary>
		private void DoSetPowerState(LantavoPrinterPowerState intendedPowerState)
		{
			_intendedPowerState = intendedPowerState;
			_printerPowerStateSubManager.SetPrinterPowerState(intendedPowerState);
			_powerStateChangeTimer.Change(POWER_CHANGE_RETRY_INTERVAL, Timeout.Infinite);
		}

		/// <summary>
		/// Goes from state warm to state idle when we notice that the printer errors have been cleared.
		/// </summary> 
		[LantavoTraceEntryExit]
		private void CheckPrinterState()
		{
			// If the printer, its state info or its state is missing, the errors count as None,
			// which here looks the same as errors being cleared.
			var curErrors = LantavoPrinterErrors.None;
			if (_hostPrinter != null 
				&& _hostPrinter.PrinterStateInfo != null 
				&& _hostPrinter.PrinterStateInfo.State != null)
			{
				curErrors = _hostPrinter.PrinterStateInfo.State.Errors;
			}

			LantavoTracer.TraceInfo("Errors: {0} -> {1}", _hostPrinterErrors, curErrors);
			// Example: the last errors were a non-None set, the current errors are None and the
			// printer is Warm, so it is sent to Idle. If the last errors were already None,
			// nothing is requested. Null-conditional access covers the call from the constructor.
			if (_printerPowerStateSubManager?.PrinterPowerState == LantavoPrinterPowerState.Warm 
				&& _hostPrinterErrors != LantavoPrinterErrors.None
				&& curErrors == LantavoPrinterErrors.None)
			{
				// all printer errors cleared
				LantavoTracer.TraceInfo("Warm -> Idle");
				DoSetPowerState(LantavoPrinterPowerState.Idle);
				_powerIdleTimer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
			}
			// Always stored, so the next call compares against this snapshot even when no
			// transition happened.
			_hostPrinterErrors = curErrors;
		}

		[LantavoTraceEntryExit]
		private void RegisterPrinter(LantavoInstalledPrinter printer)
		{
			// Reference comparison: passing the already registered instance does nothing, not even
			// CheckPrinterState, so the handler is never attached twice.
			if (!ReferenceEquals(printer, _hostPrinter))
			{
				// Printer changed
				if (_hostPrinter != null)
				{
					LantavoTracer.TraceInfo("Unregister: " + _hostPrinter.DisplayName);
					// PrinterStateInfo.State is dereferenced without null checks here and at the
					// subscription below, so a printer passed in must carry both.
					_hostPrinter.PrinterStateInfo.State.PropertyChanged -= PrinterStateInfo_State_PropertyChanged;
				}
				_hostPrinter = printer;
				if (_hostPrinter != null)
				{
					LantavoTracer.TraceInfo("Register: " + _hostPrinter.DisplayName);
					_hostPrinter.PrinterStateInfo.State.PropertyChanged += PrinterStateInfo_State_PropertyChanged;
				}

				// After a switch, the last errors of the old printer are compared with the current
				// errors of the new one.
				CheckPrinterState();
			}
		}
		#endregion

		#region Suspend

		private void CheckIfAnyRemoteClientsAreLoggedOn()
		{
			// One query covers both client types; only whether any exist is kept.
			var clients = _sessionManager.GetClientsByType(LantavoClientTypes.Rcc | LantavoClientTypes.JobCommunication);

			_anyRemoteClientsAreLoggedOn = clients.Any();
		}

		[LantavoTraceEntryExit]
		private void TrySuspendState()
		{
			// Timer.Change returns false if the change fails. Each call re-arms the 30 s one-shot,
			// so repeated Cold or log-off events keep pushing the suspend decision back.
			if (_timerToDelaySuspend.Change(30000 /* 30sec */, Timeout.Infinite))
			{
				LantavoTracer.TraceInfo("Updated the delay suspend timer. The system will start suspend in 30sec." );
			}
			else
			{
				LantavoTracer.TraceError("Could not update the timer to delay suspend.");
			}
		}

		[LantavoTraceEntryExit]
		private void TrySuspendStateTimerCallback(object state)
		{
			// Locks are taken in the order _lockTimer, up/down timer lock, idle timer lock. Other
			// code taking more than one of them must use the same order to avoid deadlock.
			bool requestSuspend = false;

			lock (_lockTimer)
			{
				lock (_powerUpDownTimer.Lock)
				{
					lock (_powerIdleTimer.Lock)
					{
						// Idle timer awaiting server state cold sleep?
						if (_powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.Idle))
						{
							if (_powerSaveSetting.PowerSaveIdleEvents[LantavoPrinterPowerState.Cold].Active)
							{
								if (_powerSaveSetting.PowerSaveColdSleepIdleTimerSuspendStateEnabled)
								{
									requestSuspend = true;
								}
								else
								{
									LantavoTracer.TraceInfo("Not suspending the controller because suspend is switched off.");
								}
							}
							else
							{
								LantavoTracer.TraceInfo("Not suspending the controller because cold sleep idle timer is switched off.");
							}
						}

						// Up Down timer awaiting cold sleep?
						if (_upDownTimerRequestSuspendState)
						{
							requestSuspend = true;
						}

						if (requestSuspend)
						{
							// Even when suspend was asked for, it happens only with no remote
							// clients logged on and the printer already reporting Cold.
							if (!_anyRemoteClientsAreLoggedOn)
							{
								// Put the server into sleep mode
								// Putting the server into sleep mode should be enough since it will turn off the printer anyway. Since we take 
								// the controller out of the boot sequence the printer will not come on again until after the controller is 
								// rebooted.

								if (_printerPowerStateSubManager.PrinterPowerState == LantavoPrinterPowerState.Cold)
								{
									LantavoTracer.TraceInfo("Suspending controller...");

									// Reset only the now triggering timer type. E.g. if Up Down times out, reset the server state to 
									// ON. The H/W however remains in cold sleep mode. This is necessary since the Up Downs shall be able to timeout
									// from scratch again. We would not want it to just continue at such moment.

									_upDownTimerRequestSuspendState = false;

									// To be sure let us wait a little for completion of accounting event log writings. If this event
									// is in fact causing the idle timer to time out.
									Thread.Sleep(1000);

									// Suspend state can be entered only on systems where Hibernate is not enabled
									LantavoPowerSaveTimer.SetSuspendState();

									LantavoTracer.TraceInfo("...Resumed controller.");
								}
								else
								{
									LantavoTracer.TraceInfo("Not suspending the controller because the H/W is not in cold sleep mode.");
								}
							}
							else
							{
								LantavoTracer.TraceInfo("Not suspending the controller because remote clients are still logged on.");
							}
						}
						else
						{
							// Also reached when the idle type is enabled but its Cold event or the
							// suspend switch is off and the up/down flag is not set.
							LantavoTracer.TraceInfo("Not suspending the controller because idle or up/down timer is switched off.");
						}
					}
				}
			}
		}
		#endregion

		#region TimerCallback

		/// <summary>
		/// Callback for checking whether power state change is done.
		/// </summary>
		/// <param name="state">The callback parameter</param>
		private void CheckPowerStateChangeDoneCallback(object state)
		{
			lock (_lockTimer)
			{
				var curPowerState = _printerPowerStateSubManager.PrinterPowerState;
				// Example: intended Cold, current Warm after 10 s, so the request is re-sent and
				// the timer re-armed, repeating every 10 s until Cold is reported. Once the states
				// match, the intention is reset to None and the timer stays disarmed.
				if (_intendedPowerState != LantavoPrinterPowerState.None && _intendedPowerState != curPowerState)
				{
					// Assume printer has not begun power change.
					LantavoTracer.TraceInfo("Printer did not reach power state {0} after {1} ms, still at {2}. Trying again.",
						_intendedPowerState, POWER_CHANGE_RETRY_INTERVAL, curPowerState);
					// Try again.
					DoSetPowerState(_intendedPowerState);
				}
				else
				{
					// Power state change done.
					_intendedPowerState = LantavoPrinterPowerState.None;
				}
			}
		}


        /// <summary>
        /// Callback for Wake-Up printer.
        /// </summary>
        /// <param name="state">The callback parameter</param>
        private void WakeUpPrinterCallback(object state)
		{
			lock (_lockTimer)
			{
				// Runs on a thread-pool thread, so it takes the lock itself.
				WakeUpPrinter();
			}
		}
		#endregion

		[LantavoTraceEntryExit]
		private void UpdateUpDownTimer(bool delayed)
		{
			// Acts only when the enabled flag changes. The delayed path, used for setting changes,
			// leaves the suspend flag untouched, while the immediate path clears it.
			bool isUpDownTimerEnabled = _powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.UpDown);
			if (isUpDownTimerEnabled != _upDownTimerActive)
			{
				_upDownTimerActive = isUpDownTimerEnabled;
				if (delayed)
				{
					_powerUpDownTimer.RestartEventTimerDelayed(_upDownTimerActive);
				}
				else
				{
					_upDownTimerRequestSuspendState = false;
					_powerUpDownTimer.RestartEventTimer(_upDownTimerActive);
				}
			}
		}

		[LantavoTraceEntryExit]
		private void UpdateIdleTimer(bool delayed)
		{
			// Same change-only rule as UpdateUpDownTimer, without any suspend flag.
			bool isIdleTimerEnabled = _powerSaveSetting.PowerSaveTimerTypes.HasFlag(LantavoPowerSaveTimerTypes.Idle);
			if (isIdleTimerEnabled != _idleTimerActive)
			{
				_idleTimerActive = isIdleTimerEnabled;
				if (delayed)
				{
					_powerIdleTimer.RestartIdleTimerDelayed(_idleTimerActive);
				}
				else
				{
					_powerIdleTimer.RestartIdleTimer(_idleTimerActive);
				}
			}
		}

		[LantavoTraceEntryExit]
		private void UpdateTimer(bool delayed)
		{
			// Up/down first, then idle; each is independent.
			UpdateUpDownTimer(delayed);
			UpdateIdleTimer(delayed);
		}

		/// <summary>
		/// Returns the date/time of the latest client activity.
		/// </summary>
		[LantavoTraceEntryExit]
		private DateTime GetLatestClientActivityDateTime()
		{
			// Returned unchanged when there are no clients, none answers a ping, or the client
			// list lookup throws InvalidOperationException.
			var startDateTime = DateTime.MinValue;

			try
			{
				var clientIds = _callbackManager.GetClientIds(LantavoClientTypes.All);

				foreach (var clientId in clientIds)
				{
					try
					{
						// Clients that fail TryPing are skipped without being queried.
						if (_callbackManager.TryPing(clientId))
						{
							var utcDateTime = _callbackManager.Execute(clientId,
								service => service.ServiceCallbackRequestLastActivityDateTime());


							// MinValue means the client reported no activity. Other values are
							// converted to local time before comparing. Example: clients at 09:00
							// and 09:05 local give 09:05.
							if (utcDateTime > DateTime.MinValue)
							{
								var localDateTime = utcDateTime.ToLocalTime();
								LantavoTracer.TraceInfo(" lastActivityUniversalDateTime {0}", utcDateTime);
								LantavoTracer.TraceInfo(" lastActivityLocalDateTime {0}", localDateTime);

								if (localDateTime > startDateTime)
								{
									startDateTime = localDateTime;
								}
							}
						}
					}
					catch (InvalidOperationException ex)
					{
						LantavoTracer.TraceExceptionMessageAndType(ex);
					}

					// Checked inside the loop for each client: if the printer shows any busy
					// activity, the result becomes the current local time.
					if (_hostPrinter != null &&
						_hostPrinter.PrinterStateInfo.State.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
					{
						startDateTime = DateTime.Now;
					}
				}
			}
			catch (InvalidOperationException ex)
			{
				LantavoTracer.TraceExceptionMessageAndType(ex);
			}

			return startDateTime;
		}

		#endregion

		#region ForEventHandler

		[LantavoTraceEntryExit]
		private void HandlePowerModeChangedInternal(PowerModes mode)
		{
			// Only Resume is handled; every other power mode is ignored.
			switch (mode)
			{
				case PowerModes.Resume:
					DoSetPowerState(LantavoPrinterPowerState.Idle);
					_upDownTimerRequestSuspendState = false;
					_powerUpDownTimer.RestartEventTimer();
					_powerIdleTimer.RestartIdleTimer();
					break;
			}
		}

		private void TimeChangedHelper()
		{
			var lockTaken = false;
			try
			{
				// TryEnter with no timeout returns at once; if another thread is already inside,
				// this notification is only traced.
				lockTaken = Monitor.TryEnter(_timeChangedHelperMonitor);

				if (lockTaken)
				{
					LantavoTracer.TraceInfo("Acquired");

					lock (_lockTimer)
					{
						// A clock change makes earlier deadlines meaningless, so both timers
						// restart and any up/down suspend request is dropped.
						_upDownTimerRequestSuspendState = false;
						_powerUpDownTimer.RestartEventTimer();
						_powerIdleTimer.RestartIdleTimer();
					}
				}
				else
				{
					LantavoTracer.TraceInfo("Not acquired");
				}
			}
			finally
			{
				// Exit only if TryEnter succeeded; calling Exit without owning the monitor throws.
				if (lockTaken)
				{
					Monitor.Exit(_timeChangedHelperMonitor);
				}
			}
		}

		/// <summary>
		/// Wake up printer by canceling pending sleep event.
		/// </summary>
		private void WakeUpPrinter()
		{
			LantavoTracer.TraceInfo("Cancel sleep");
			// Also restarts the idle timer so the printer is not sent back to sleep on the old
			// schedule.
			DoSetPowerState(LantavoPrinterPowerState.Idle);
			_powerIdleTimer.RestartIdleTimer(LantavoPrinterPowerState.Idle);
		}
		#endregion

		[LantavoTraceEntryExit]
		private void TargetManager_WakeUpPrinterNeeded(object sender, EventArgs e)
		{
			try
			{
				// Goes through the public method so its initialized and disposed checks apply; any
				// exception, such as one raised before Initialize, is traced and swallowed.
				ChangePrinterPowerStateRequest(LantavoPrinterPowerState.Idle);
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}

		[LantavoTraceEntryExit]
		private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					// TCP/IP or engine changes may replace the host printer, so it is re-read;
					// RegisterPrinter ignores the same instance.
					if (e.ChangeType.HasAny(LantavoTargetChangeTypes.TcpipChanged | LantavoTargetChangeTypes.EngineChanged))
					{
						LantavoTracer.TraceInfo("Retrieved a target changed event of type {0}, hence registering the host printer.", e.ChangeType);
						RegisterPrinter(_targetManager.HostPrinter);
					}
					else if (e.ChangeType.HasFlag(LantavoTargetChangeTypes.BidiStateChanged))
					{
						// Null-conditional access because the host printer or its state may be
						// missing.
						var state = _hostPrinter?.PrinterStateInfo?.State;

						if (state != null && state.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
						{
							LantavoTracer.TraceInfo("Activities: {0}", state.Activities.ToString());
							_powerIdleTimer.SetLastActivityDateTimeToNow();
						}
					}
					else
					{
						LantavoTracer.TraceInfo("Retrieved a target changed event of type {0}, but it was irrelevant.", e.ChangeType);
					}
				}
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}

		[LantavoTraceEntryExit]
		private void PrinterStateInfo_State_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					// Matched by property-name string; other properties are ignored.
					switch (e.PropertyName)
					{
						case "Errors":
							CheckPrinterState();
							break;
						case "Activities":
							// Dereferenced without null checks, since this handler is attached
							// only to the registered printer's state.
							if (_hostPrinter.PrinterStateInfo.State.Activities.HasAny(PRINTER_ACTIVITIES_INDICATING_NOT_IDLE))
							{
								_powerIdleTimer.SetLastActivityDateTimeToNow();
							}
							break;
					}
				}
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}
        [LantavoTraceEntryExit]
		private void SessionManager_ClientLogOn(object sender, LantavoClientLogOnOffEventArgs e)
		{
			try
			{
				// Job-type log-ons do not refresh the flag, while every log-off does.
				if (!e.ClientType.HasFlag(LantavoClientTypes.Job))
				{
					lock (_lockTimer)
					{
                        CheckIfAnyRemoteClientsAreLoggedOn();
					}
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

        [LantavoTraceEntryExit]
		private void SessionManager_ClientLogOff(object sender, LantavoClientLogOnOffEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
                    CheckIfAnyRemoteClientsAreLoggedOn();

					// Eventually try to suspend the entire system, even if this event did not signal
					// a power idle timeout but a client log off
					TrySuspendState();
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		[LantavoTraceEntryExit]
		private void PowerSaveSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					// Only a timer-type change matters, and it uses the delayed restart variants.
					if (e.PropertyName == "PowerSaveTimerTypes")
					{
						UpdateTimer(true);
					}
				}
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}

		[LantavoTraceEntryExit]
		private void SettingManager_ServerTimeChanged(object sender, EventArgs e)
		{
			try
			{
				TimeChangedHelper();
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}

        [LantavoTraceEntryExit]
		private void SystemEvents_TimeChanged(object sender, EventArgs e)
		{
			try
			{
				TimeChangedHelper();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}
        [LantavoTraceEntryExit]
		private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					HandlePowerModeChangedInternal(e.Mode);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		[LantavoTraceEntryExit]
		private void PowerUpDownTimer_UpDownTimerElapsedEvent(object sender, LantavoPowerUpDownTimerElapsedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					// Resume wakes the printer and restarts the cycle; StatusChange sends it Cold
					// and marks that the up/down timer asks for suspend.
					switch (e.PowerMode)
					{
						case PowerModes.Resume:
							DoSetPowerState(LantavoPrinterPowerState.Idle);
							_upDownTimerRequestSuspendState = false;
							_powerUpDownTimer.RestartEventTimer();
							break;
						case PowerModes.StatusChange:
							DoSetPowerState(LantavoPrinterPowerState.Cold);
							_upDownTimerRequestSuspendState = true;

							// eventually we can suspend now
							TrySuspendState();

							break;
					}
				}
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}

		[LantavoTraceEntryExit]
		private void PowerIdleTimer_IdleTimerElapsedEvent(object sender, LantavoPowerIdleTimerElapsedEventArgs e)
		{
			try
			{
				lock (_lockTimer)
				{
					// Each reported state is requested as is; only Cold also attempts a suspend.
					switch (e.PrinterPowerState)
					{
						case LantavoPrinterPowerState.Idle:
							DoSetPowerState(LantavoPrinterPowerState.Idle);
							break;
						case LantavoPrinterPowerState.Warm:
							DoSetPowerState(LantavoPrinterPowerState.Warm);
							break;
						case LantavoPrinterPowerState.Cold:
							DoSetPowerState(LantavoPrinterPowerState.Cold);

							// eventually we can suspend now
							TrySuspendState();

							break;
					}
				}
			}
			catch (Exception ev)
			{
				LantavoTracer.TraceException(ev);
			}
		}
        [LantavoTraceEntryExit]
		private void JobManager_PendingJobsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			try
			{
				// Called without _lockTimer; it only marks activity as now for the idle timer.
				_powerIdleTimer.SetLastActivityDateTimeToNow();
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

        [LantavoTraceEntryExit]
		private void JobManager_PendingJobsChanged(object sender, EventArgs e)
		{
			try
			{
				// Does not wake the printer directly: it arms a 100 ms one-shot whose callback
				// takes _lockTimer on a timer thread.
				if (_jobManager.AreAnyActiveJobsForPrinterAvailable(_hostPrinter))
				{
					_timerToWakeUpPrinter.Change(100, Timeout.Infinite);
				}
			}
			catch (Exception ex)
			{
				LantavoTracer.TraceException(ex);
			}
		}

		#region Dispose

		/// <summary>
		/// Runs its body only once, and marks the instance disposed even when disposing is false.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					// Static events go first so the system no longer calls into an instance whose
					// timers are about to be disposed.
					SystemEvents.PowerModeChanged -= SystemEvents_PowerModeChanged;
					SystemEvents.TimeChanged -= SystemEvents_TimeChanged;

					if (_settingManager != null)
					{
						_settingManager.ServerTimeChanged -= SettingManager_ServerTimeChanged;
					}

					if (_printerPowerStateSubManager != null)
					{
						_printerPowerStateSubManager.Dispose();
					}

					if (_sessionManager != null)
					{
						_sessionManager.ClientLogOn -= SessionManager_ClientLogOn;
						_sessionManager.ClientLogOff -= SessionManager_ClientLogOff;
					}

					if (_powerSaveSetting != null)
					{
						_powerSaveSetting.PropertyChanged -= PowerSaveSetting_PropertyChanged;
					}

					if (_jobManager != null)
					{
						_jobManager.PendingJobsCollectionChanged -= JobManager_PendingJobsCollectionChanged;
						_jobManager.PendingJobsChanged -= JobManager_PendingJobsChanged;
					}

					if (_powerUpDownTimer != null)
					{
						_powerUpDownTimer.UpDownTimerElapsedEvent -= PowerUpDownTimer_UpDownTimerElapsedEvent;
						_powerUpDownTimer.Dispose();
					}

					if (_powerIdleTimer != null)
					{
						_powerIdleTimer.IdleTimerElapsedEvent -= PowerIdleTimer_IdleTimerElapsedEvent;
						_powerIdleTimer.Dispose();
					}

					if (_timerToDelaySuspend != null)
					{
						_timerToDelaySuspend.Dispose();
					}

					if (_powerStateChangeTimer != null)
					{
						_powerStateChangeTimer.Dispose();
					}

					if (_timerToWakeUpPrinter != null)
					{
						_timerToWakeUpPrinter.Dispose();
					}
				}

				_disposed = true;
			}
		}

		[LantavoTraceEntryExit]
        public void Dispose()
		{
			// Suppresses finalization although no finalizer is declared; Dispose(true) does all
			// cleanup.
			Dispose(true);
			// ReSharper disable once GCSuppressFinalizeForTypeWithoutDestructor
			// A destructor is NOT implemented, but this suppression created to prevent
			// false-positive ReSharper findings.
			GC.SuppressFinalize(this);
		}

		#endregion
	}
}
