/*
 * Keeps a client's session with the server: it opens the communication channel, logs on and off,
 * checks the server's version claim, and keeps a localized status text up to date. Log-on and
 * log-off go through DoLogOn/DoLogOff, which run either on the caller's thread or on a background
 * task. The background path sends UI-bound property changes through the dispatcher. When the
 * channel closes or faults, or the active connection setting changes, the reconnect timer is
 * started. It retries log-on on each tick until the client is logged on, and can switch a
 * designated setting to working offline after enough failed attempts. _pendingOperation,
 * _connectionFailed and _versionMismatch are shared by these paths and carry each attempt's
 * outcome to the next step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Reflection;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers
{
   /// <summary>
   /// Controls the connection to the server.
   /// </summary>
   public class LantavoConnectionController<TSetting> : LantavoController, ILantavoConnectionController, ILantavoServiceCallbackConnection
      where TSetting : ILantavoClientSetting
   {
      private ILantavoClientSettingController<TSetting> _clientSettingController;
      private readonly LantavoTaskExecutionHelper _executorUpdateServerStatus;
      private readonly LantavoTimer _reconnectTimer;
      /// <summary>
      /// Iteration number of the reconnect timer at which counting restarts. It is set when the
      /// setting switches to working offline, and reset to 0 when the timer starts anew or log-on
      /// succeeds.
      /// </summary>
      private long _offsetConnectionAttemptCounter;
      /// <summary>
      /// Set while a log-on or log-off runs, so that overlapping requests from the timer, the
      /// public methods or the shutdown callback are dropped rather than queued. It is cleared at
      /// the end of DoLogOnSync and DoLogOffSync.
      /// </summary>
      private bool _pendingOperation;
      /// <summary>
      /// Outcome of the latest open or log-on attempt. DoLogOnSync reads it right after
      /// OpenConnection to decide whether to call ServiceLogOn at all.
      /// </summary>
      private bool _connectionFailed;
      private ILantavoWakeOnLANManager _wakeOnLanManager;
      /// <summary>
      /// Non-zero while an outside party has announced initialization. ReconnectTimerDoWorkAsync
      /// does not log on while it is non-zero.
      /// </summary>
      private int _externalInitializationCounter;
      /// <summary>
      /// Set by the server shutdown callback, and cleared only when IsLoggedOn becomes true. While
      /// set, a closed or faulted channel restarts the reconnect timer only for Admin or Zenlevel
      /// client types.
      /// </summary>
      private bool _shutdownPending;
      /// <summary>
      /// Result of the last version comparison, or null when no version claim was received. The
      /// status text uses it to show which side is newer.
      /// </summary>
      private LantavoVersionMismatch _versionMismatch;
      /// <summary>
      /// Awaited in registration order before an automatic log-off caused by a changed connection
      /// setting. Explicit LogOff calls and the shutdown path do not run them.
      /// </summary>
      private List<Func<Task>> _previewLogOffCallbacks;
      private bool _isLoggedOn;
      /// <summary>
      /// Item1 is the name of a localized format text and Item2 its format arguments, which may be
      /// null.
      /// </summary>
      private Tuple<string, object[]> _serverStatusTextTuple;
      private bool _disposed;

      /// <summary>
      /// Gets the ConnectionAttemptCounter.
      /// </summary>
      public long ConnectionAttemptCounter
      {
         // Counts attempts since the last restart and never goes below zero. Example: timer at
         // iteration 9 with offset 6 gives 3; an offset above the iteration number gives 0.
         get { return Math.Max(0, _reconnectTimer.IterationNumber - _offsetConnectionAttemptCounter); }
      }

      /// <summary>
      /// Gets the current client id.
      /// </summary>
      public Guid ClientId
      {
         get { return _clientSettingController.ClientSetting.ClientId; }
      }

      /// <summary>
      /// Gets the current client type.
      /// </summary>
      public LantavoClientTypes ClientType
      {
         get { return _clientSettingController.ClientSetting.ClientType; }
      }

      /// <summary>
      /// Gets the connection setting.
      /// </summary>
      /// <value>
      /// The connection setting.
      /// </value>
      public ILantavoClientConnectionSettingReadOnly ConnectionSetting
      {
         get
         {
            return _clientSettingController.ClientSetting.ActiveConnectionSetting;
         }
      }

      /// <summary>
      /// Gets whether the client is logged on at the server.
      /// </summary>
      public bool IsLoggedOn
      {
         get
         {
            return _isLoggedOn;
         }

         private set
         {
            // Only a real change raises PropertyChanged. A successful log-on also ends any
            // pending-shutdown state, so later disconnects reconnect normally again.
            if (_isLoggedOn != value)
            {
               _isLoggedOn = value;
               if (_isLoggedOn)
               {
                  _shutdownPending = false;
               }
               OnPropertyChanged(nameof(IsLoggedOn));
            }
         }
      }

      /// <summary>
      /// Gets or sets the server status text localization format and parameters.
      /// </summary>
      public Tuple<string, object[]> ServerStatusTextTuple
      {
         get
         {
            return _serverStatusTextTuple;
         }

         private set
         {
            // Compared by reference, so a new tuple with the same text and arguments still raises
            // PropertyChanged, which lets the same status be shown again.
            if (!ReferenceEquals(_serverStatusTextTuple, value))
            {
               _serverStatusTextTuple = value;
               OnPropertyChanged(nameof(ServerStatusTextTuple));
            }
         }
      }

      public LantavoProgramVersionInfo ProgramVersion { get; }

      /// <summary>
      /// Initializes a new instance of the <see cref="LantavoConnectionController{TSetting}"/> class.
      /// </summary>
      public LantavoConnectionController(ILantavoCommunicationContext communicationContext, ILantavoClientSettingController<TSetting> clientSettingController,
         ILantavoWakeOnLANManager wakeOnLanManager, ILantavoChangesManager changesManager)
         : base(communicationContext, changesManager)
      {
         if (clientSettingController == null) throw new ArgumentNullException(nameof(clientSettingController));

         // The version compared with the server's version claim comes from the assembly that
         // declares the runtime type of this instance.
         ProgramVersion = new LantavoProgramVersionInfo(GetType().GetTypeInfo().Assembly);

         _clientSettingController = clientSettingController;
         // Both subscriptions let setting changes flow into this controller. They must be in place
         // before the timer and the callbacks below can trigger a log-on that reads
         // ConnectionSetting.
         _clientSettingController.ClientSetting.PropertyChanged += ClientSetting_PropertyChanged;
         _clientSettingController.ClientSetting.ActiveConnectionSettingChanged += ClientSetting_ActiveConnectionSettingChanged;

         _isLoggedOn = false;
         _pendingOperation = false;
         _connectionFailed = false;

         // The hash code makes the timer name differ per instance. Each tick runs
         // ReconnectTimerDoWorkAsync; the timer is not started here but only through
         // StartReconnectTimer.
         _reconnectTimer = new LantavoTimer("AutomaticReconnect" + GetHashCode().ToString(CultureInfo.InvariantCulture), 300, 1000, true, ReconnectTimerDoWorkAsync);
         _offsetConnectionAttemptCounter = 0;

         _executorUpdateServerStatus = new LantavoTaskExecutionHelper("ConnectionController-UpdateServerStatus")
            .SetWorker(UpdateServerStatusViaExecutionHelperAsync);

         _wakeOnLanManager = wakeOnLanManager;
         _previewLogOffCallbacks = new List<Func<Task>>();

         // Close and fault notifications from the channel drive the automatic reconnect through
         // HandleConnectionClosedOrFaultedAsync.
         CommunicationContext.RegisterClosedCallback(HandleConnectionClosed);
         CommunicationContext.RegisterFaultedCallback(HandleConnectionFaulted);

         // Ties the ServerStatusChanged change to the status executor, whose worker is
         // UpdateServerStatusViaExecutionHelperAsync.
         FinalizeConstructor(null, new ChangeDictionary { { LantavoChanges.ServerStatusChanged, _executorUpdateServerStatus } });
      }

      /// <summary>
      /// Occurs when the LogOn command at the server succeeded.
      /// </summary>
      public event EventHandler<LantavoLogOnSuccessfulEventArgs> LogOnSuccessful;

      /// <summary>
      /// Occurs when the LogOn command at the server failed.
      /// </summary>
      public event EventHandler<EventArgs> LogOnFailed;

      /// <summary>
      /// Occurs when the LogOff command at the server succeeded.
      /// </summary>
      public event EventHandler<EventArgs> LogOffSuccessful;

      /// <summary>
      /// Occurs when the LogOff command at the server failed.
      /// </summary>
      public event EventHandler<EventArgs> LogOffFailed;

      /// <summary>
      /// Occurs when the connection is faulted.
      /// </summary>
      public event EventHandler<EventArgs> ConnectionFaulted;

      /// <summary>
      /// Occurs when the server informs about an upcoming server shutdown.
      /// </summary>
      public event EventHandler<EventArgs> ServerShutdownPending;

      #region event raisers

      private void OnLogOnSuccessful(LantavoLogOnSuccessfulEventArgs e)
      {
         LogOnSuccessful.Raise(this, e);
      }

      private void OnLogOnFailed()
      {
         LogOnFailed.Raise(this, EventArgs.Empty);
      }

      private void OnLogOffSuccessful()
      {
         LogOffSuccessful.Raise(this, EventArgs.Empty);
      }

      private void OnLogOffFailed()
      {
         LogOffFailed.Raise(this, EventArgs.Empty);
      }

      private void OnConnectionFaulted()
      {
         ConnectionFaulted.Raise(this, EventArgs.Empty);
      }

      #endregion

      /// <summary>
      /// Increments the initialization counter.
      /// <remarks>For external initialization only.</remarks>
      /// </summary>
      public void IncrementInitializationCounter()
      {
         // Interlocked keeps the count right when several initializers run in parallel. Each
         // increment needs a matching DecrementInitializationCounter, or automatic reconnects stay
         // blocked.
         Interlocked.Increment(ref _externalInitializationCounter);
      }

      /// <summary>
      /// Decrements the initialization counter.
      /// <remarks>For external deinitialization only.</remarks>
      /// </summary>
      public void DecrementInitializationCounter()
      {
         Interlocked.Decrement(ref _externalInitializationCounter);
      }

      /// <summary>
      /// Logs on at the currently configured server asynchronously.
      /// </summary>
      public void BeginLogOn()
      {
         // Returns at once; the result is only reported through the LogOnSuccessful and
         // LogOnFailed events.
         DoLogOn(true);
      }

      /// <summary>
      /// Logs off at the currently configured server asynchronously.
      /// </summary>
      public void BeginLogOff()
      {
         DoLogOff(true);
      }

      /// <summary>
      /// Logs on at the currently configured server synchronously.
      /// </summary>
      public IEnumerable<LantavoClaim> LogOn()
      {
         // Returns the server's claims. It returns null when the call was skipped (already logged
         // on, an operation pending, or no connection setting) or when the connection could not be
         // opened. On a version mismatch the claims are still returned, although IsLoggedOn stays
         // false.
         return DoLogOn(false);
      }

      /// <summary>
      /// Logs off at the currently configured server synchronously.
      /// </summary>
      public void LogOff()
      {
         DoLogOff(false);
      }

      /// <summary>
      /// Registers the given callback to be called on preview of the log off.
      /// </summary>
      /// <param name="callbackPreviewLogOff">The callback to be called.</param>
      public void RegisterPreviewLogOffCallback(Func<Task> callbackPreviewLogOff)
      {
         // No duplicate check: a callback registered twice is awaited twice.
         _previewLogOffCallbacks.Add(callbackPreviewLogOff);
      }

      /// <summary>
      /// Starts the reconnect timer for the preferred connection setting.
      /// </summary>
      public void StartReconnectTimer()
      {
         StartReconnectTimer(ConnectionSetting);
      }

      private void StartReconnectTimer(ILantavoClientConnectionSettingReadOnly connectionSetting)
      {
         // Without an active setting there is nothing to reconnect to, so the timer is left as it
         // is.
         if (connectionSetting == null)
         {
            TraceAutomatic(connectionSetting, "AutomaticLogOn - not logging on because there is no connection setting");
            return;
         }

         TraceAutomatic(connectionSetting, "AutomaticLogOn - starting AutomaticReconnect...");

         // Under Mono a client that works offline cannot log on (Mono has no duplex named pipes), so its reconnect runs on: an
         // online setting starts the attempts anew, as it does on the .NET Framework after the offline log-on.
         if (LantavoNewTools.IsMono() && !connectionSetting.WorkingOffline)
         {
            _reconnectTimer.Stop();
         }

         // The offset is reset only when Start actually started the timer. If the timer was
         // already running, the attempt count keeps running too.
         if (_reconnectTimer.Start())
         {
            _offsetConnectionAttemptCounter = 0;
         }
      }

      // called by client setting controller
      private void ClientSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         try
         {
            // Only ClientId and ClientType are relayed; other setting properties do not affect
            // this controller's properties.
            switch (e.PropertyName)
            {
               case nameof(ILantavoClientSetting.ClientId):
                  OnPropertyChanged(nameof(ClientId));
                  break;
               case nameof(ILantavoClientSetting.ClientType):
                  OnPropertyChanged(nameof(ClientType));
                  break;
            }
         }
         catch (Exception ex)
         {
            // Exceptions are traced, not rethrown, so a failing listener cannot break the setting
            // controller that raised the event.
            LantavoTracer.TraceException(ex);
         }
      }

      // called by client setting controller
      private void ClientSetting_ActiveConnectionSettingChanged(object sender, ActiveConnectionSettingChangedEventArgs e)
      {
         try
         {
            var connectionSetting = e.ConnectionSetting;
            var logonRequired = e.LogonRequired;

            bool connectionValuesChanged;
            // A null setting counts as a change only when the setting controller allows a null
            // active setting. Otherwise the null is ignored except for the property notification
            // below.
            if (connectionSetting == null)
            {
               connectionValuesChanged = _clientSettingController.ClientSetting.ActiveConnectionSettingNullAllowed;
            }
            else
            {
               // Rebuilds the communication layer from the new setting and reports whether
               // connection-relevant values differ from the current ones.
               connectionValuesChanged = CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(connectionSetting, true);
            }

            if (connectionValuesChanged)
            {
               // The event's LogonRequired flag is handed to HandleConnectionSettingUpdated, where
               // it decides whether a logged-on client logs off first.
               HandleConnectionSettingUpdated(connectionSetting, logonRequired);
            }

            // Raised even when nothing relevant changed, so bindings always see the newly active
            // setting.
            OnPropertyChanged(nameof(ConnectionSetting));
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      #region connection closed/faulted

      private void HandleConnectionClosed(object sender, EventArgs e)
      {
         // After Dispose, channel notifications are ignored so a disposed controller does not
         // start reconnecting.
         if (_disposed) return;

         // Fire and forget: the channel's notification thread is not blocked by the dispatcher
         // calls and events that follow.
         HandleConnectionClosedOrFaultedAsync(false).WaitNot("LantavoConnectionController." + nameof(HandleConnectionClosed));
      }

      private void HandleConnectionFaulted(object sender, EventArgs e)
      {
         if (_disposed) return;

         HandleConnectionClosedOrFaultedAsync(true).WaitNot("LantavoConnectionController." + nameof(HandleConnectionFaulted));
      }

      private async Task HandleConnectionClosedOrFaultedAsync(bool isFaulted)
      {
         try
         {
            Tuple<string, object[]> serverStatusTextTuple;
            // A server-newer mismatch is checked first. When neither side is newer, or no mismatch
            // is known, the plain disconnected text is used.
            if (_versionMismatch != null && _versionMismatch.ServerNewer)
            {
               serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_ServerNewer_Format), new object[] { _versionMismatch.ServerVersion });
            }
            else if (_versionMismatch != null && _versionMismatch.ClientNewer)
            {
               serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_ClientNewer_Format), new object[] { _versionMismatch.ClientVersion });
            }
            else
            {
               serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_Disconnected_Format), null);
            }

            // The status update is not awaited; only the IsLoggedOn change below is awaited before
            // events are raised.
            LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple)
               .WaitNot("HandleConnectionClosedOrFaultedAsync-ServerStatusTextTuple");

            // Marks the session as broken so the next open attempt starts from a failed state
            // until Channel.Open succeeds.
            _connectionFailed = true;

            if (IsLoggedOn)
            {
               await LantavoDispatcherHelper.RunNormalPriorityAsync(() => IsLoggedOn = false);
            }

            // A plain close is reported as a successful log-off, a fault through
            // ConnectionFaulted.
            if (isFaulted)
            {
               OnConnectionFaulted();
            }
            else
            {
               OnLogOffSuccessful();
            }

            // During a server shutdown most clients wait instead of polling; clients whose type
            // has the Admin or Zenlevel flag reconnect anyway. The setting is read again here, so
            // the currently active one is used.
            if (!_shutdownPending || ClientType.HasAny(LantavoClientTypes.Admin | LantavoClientTypes.Zenlevel))
            {
               StartReconnectTimer(ConnectionSetting);
            }
         }
         catch (Exception ex)
         {
            LantavoTracer.TraceException(ex);
         }
      }

      [SuppressMessage("Gendarme.Rules.Performance", "PreferLdelemaAndStelemaRule")]
      private static void ExecuteActionDispatchedIfNecessary(bool inNewThread, Action action)
      {
         // inNewThread means the caller runs off the dispatcher thread. The action is marshalled
         // there and the caller blocks until it has run, so its effect is visible to the next
         // line. Otherwise the caller is assumed to be on the right thread and the action runs
         // inline.
         if (inNewThread)
         {
            LantavoDispatcherHelper.RunNormalPriorityAsync(action)
               .WaitSync();
         }
         else
         {
            action.Invoke();
         }
      }

      private void OpenConnection(ILantavoClientConnectionSettingReadOnly connectionSetting, bool inNewThread)
      {
         var channel = CommunicationContext.CommunicationChannel;
         // Without a channel the method returns with no status change and _connectionFailed left
         // as it was.
         if (channel == null) return;

         var channelName = channel.RemoteAddress.Uri.Host + ":" + channel.RemoteAddress.Uri.Port;
         Exception openException = null;

         try
         {
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_Connecting_Format), null));

            // An already opened channel is reused as is, and _connectionFailed is then not changed
            // by this call.
            if (channel.State != CommunicationState.Opened)
            {
               channel.Open();
               // Cleared only after Open succeeded, so any exception below leaves the failed state
               // set.
               _connectionFailed = false;
               LantavoTracer.TraceInfo("Channel to server at {0} opened. SessionId: {1}", channelName, channel.SessionId);

               // MAC discovery has its own try block, so a failure here is only traced and does
               // not mark the connection as failed.
               try
               {
                  if (_clientSettingController.ServerType.IsOffline())
                  {
                     LantavoTracer.TraceInfo("Since working offline the mac address is not determined.");
                  }
                  else if (_wakeOnLanManager != null)
                  {
                     // Works on a writable copy; the stored setting changes only through
                     // UpdateConnectionSetting below.
                     var madd = new LantavoClientConnectionSetting(connectionSetting);
                     var oldStoredMac = (madd.ServerMacAddress == null) ? "null" : BitConverter.ToString(madd.ServerMacAddress);
                     var newActualMac = _wakeOnLanManager.RequestMacAddressFromHost(madd.ServerHost);

                     if (newActualMac == null)
                     {
                        LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because no mac address could be determined. (setting: {0})", madd, madd.ServerHost, oldStoredMac);
                     }
                     else if (madd.ServerMacAddress.ArraysEqual(newActualMac))
                     {
                        LantavoTracer.TraceInfo("The mac address for printer {1} stays {2} because it is up to date. (setting: {0})", madd, madd.ServerHost, oldStoredMac);
                     }
                     else
                     {
                        // Only a changed address is stored and backed up. An unknown or unchanged
                        // address leaves the setting untouched.
                        LantavoTracer.TraceInfo("The mac address for printer {1} updates from {2} to {3}. (setting: {0})", madd, madd.ServerHost, oldStoredMac, BitConverter.ToString(newActualMac));
                        madd.ServerMacAddress = newActualMac;
                        _clientSettingController.ClientSetting.UpdateConnectionSetting(madd);
                        _clientSettingController.BackupClientSetting();
                     }
                  }
                  else
                  {
                     LantavoTracer.TraceWarning("There is no wake-on-LAN manager, hence the mac address cannot be determined.");
                  }
               }
               catch (Exception ex)
               {
                  LantavoTracer.TraceException(ex);
               }
            }
         }
         catch (ProtocolException protocolException)
         {
            openException = protocolException;
            LantavoTracer.TraceWarning("Received protocol exception for channel '{0}' during Channel.Open(): {1}.", channelName, protocolException.MessageAndType());
            // A protocol mismatch may come from the security mode, so the secured flag is flipped
            // for the next attempt. This attempt still counts as failed.
            ToggleUseSecuredConnection(connectionSetting);
         }
         catch (FaultException faultException)
         {
            openException = faultException;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because of fault exception: {1}.", channelName, faultException.MessageAndType());
         }
         catch (EndpointNotFoundException endpointNotFoundException)
         {
            openException = endpointNotFoundException;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because no endpoint was found.", channelName);
         }
         catch (CommunicationException communicationException)
         {
            openException = communicationException;
            LantavoTracer.TraceWarning("Connection to channel '{0}' could not be established due to: {1}.", channelName, communicationException.MessageAndType());
            // A general communication error also flips the secured flag. A fault, a missing
            // endpoint or a timeout leave the setting unchanged.
            ToggleUseSecuredConnection(connectionSetting);
         }
         catch (TimeoutException timeoutException)
         {
            openException = timeoutException;
            LantavoTracer.TraceWarning("Connection to server at {0} could not be established because a timeout exception occurred.", channelName);
         }
         catch (Exception ex)
         {
            openException = ex;
            LantavoTracer.TraceException("Connection to server at {0} threw exception: {1}.", channelName, ex.MessageAndType());
         }

         // Any caught open failure sets the disconnected text and the failed flag, which
         // DoLogOnSync checks right after this call.
         if (openException != null)
         {
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_Disconnected_Format), null));
            _connectionFailed = true;
         }
      }

      private void ToggleUseSecuredConnection(ILantavoClientConnectionSettingReadOnly connectionSetting)
      {
         // The flipped value is stored and backed up, so it is used by the next log-on, for
         // example from the next reconnect tick. Two failures in a row flip it back.
         var cs = new LantavoClientConnectionSetting(connectionSetting);
         LantavoTracer.TraceWarning("Now changing UseSecuredConnection from {0} to {1} and retry.", cs.UseSecuredConnection, !cs.UseSecuredConnection);
         cs.UseSecuredConnection = !cs.UseSecuredConnection;
         _clientSettingController.ClientSetting.UpdateConnectionSetting(cs);
         _clientSettingController.BackupClientSetting();
      }

      #endregion

      #region log on / log off

      private IEnumerable<LantavoClaim> DoLogOn(bool inNewThread)
      {
         IEnumerable<LantavoClaim> result = null;

         // prepare operation
         var connectionSetting = ConnectionSetting;
         // All three conditions must hold; otherwise nothing happens and null is returned. The
         // setting is captured once so the background task works with the same setting that was
         // checked.
         if ((IsLoggedOn == false) && (_pendingOperation == false) && (connectionSetting != null))
         {
            _pendingOperation = true;

            if (inNewThread)
            {
               // process operation in new thread
               Task.Run(() => DoLogOnSync(connectionSetting, true)).WaitNot("LantavoConnectionController." + nameof(DoLogOn));
            }
            else
            {
               // process operation in calling thread
               result = DoLogOnSync(connectionSetting, false);
            }
         }
         return result;
      }

      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      private IEnumerable<LantavoClaim> DoLogOnSync(ILantavoClientConnectionSettingReadOnly connectionSetting, bool inNewThread)
      {
         IEnumerable<LantavoClaim> result = null;

         // The false argument differs from the call in
         // ClientSetting_ActiveConnectionSettingChanged. A false result is only traced, and the
         // attempt goes on.
         if (!CommunicationContext.UpdateCommunicationLayerViaExistingChannelBuilderAndNewSetting(connectionSetting, false))
         {
            LantavoTracer.TraceThisCannotHappen("The CommunicationLayer could not be updated via the current connection setting.");
         }

         // Order matters: the wake-on-LAN packet goes out before the open, so a sleeping server
         // has a chance to wake up.
         TrySendWakeOnLanPacket(connectionSetting);

         OpenConnection(connectionSetting, inNewThread);

         if (_connectionFailed)
         {
            LantavoTracer.TraceInfo("Connection failed.");
         }
         else
         {
            Exception ex = null;
            try
            {
               // ExecuteNoCatch lets service errors reach the catch blocks below instead of
               // handling them inside the context.
               result = CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOn(ClientId, ClientType), "service.ServiceLogOn(ClientId, ClientType)");

               // check version
               var versionClaim = result.FirstOrDefault(c => c.ClaimType.Equals(LantavoClaim.VersionClaimType));
               if (versionClaim != null)
               {
                  var serverVersionInfo = new Version((string)versionClaim.Resource);
                  LantavoTracer.TraceInfo("The server assembly version for the login attempt is {0}", serverVersionInfo);
                  LantavoTracer.TraceInfo("The own assembly version for the login attempt is {0}", ProgramVersion.Version);
                  _versionMismatch = new LantavoVersionMismatch(serverVersionInfo, ProgramVersion.Version);
                  if (_versionMismatch.HasMismatch)
                  {
                     LantavoTracer.TraceWarning("The server (V: {0}) and client (V: {1}) do not match. The connection will be closed.", serverVersionInfo, ProgramVersion.Version);
                  }
               }
               else
               {
                  _versionMismatch = null;
                  LantavoTracer.TraceError("The server did not sent a version information claim. The connection will be closed.");
               }

               // Logged on only with a version claim and no mismatch; a missing claim therefore
               // counts as a failed log-on.
               var isLoggedOn = _versionMismatch != null && !_versionMismatch.HasMismatch;

               ExecuteActionDispatchedIfNecessary(inNewThread, () => IsLoggedOn = isLoggedOn);

               if (isLoggedOn)
               {
                  // Only a log-on that passed the version check marks this setting as the one to
                  // fall back to for working offline.
                  _clientSettingController.UpdateConnectionSettingForWorkingOffline(connectionSetting);
               }
            }
            catch (CommunicationException ce)
            {
               ex = ce;
            }
            catch (LantavoConcurrentLogOnException concurrentLogOnException)
            {
               ex = concurrentLogOnException;
            }
            catch (InvalidOperationException invalidOpException)
            {
               ex = invalidOpException;
            }
            catch (Exception otherException) when (otherException is TimeoutException || otherException is ArgumentException || otherException is FormatException || otherException is OverflowException || otherException is InvalidCastException)
            {
               ex = otherException;
            }

            if (ex != null)
            {
               // A server-shutdown failure is recognised by its exact message. The status text is
               // then left as it is instead of showing the generic log-on error.
               if (ex.Message != "Operation failed because of server shutdown.")
               {
                  ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_DefaultLogOnException_Format), null));
               }
               _connectionFailed = true;
               LantavoTracer.TraceInfo("LogOn failed with exception: {0}.", ex.MessageAndType());
               OnLogOnFailed();
            }
            else if (IsLoggedOn == false)
            {
               LantavoTracer.TraceInfo("LogOn failed.");

               var channel = CommunicationContext.CommunicationChannel;
               if ((channel != null) && (channel.State != CommunicationState.Closed))
               {
                  if (result != null)
                  {
                     CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), "service.ServiceLogOff()");
                  }

                  LantavoTracer.TraceInfo("Closed the connection due to non matching version information.");

                  // An opened channel is closed cleanly, while a faulted one can only be aborted.
                  if (channel.State == CommunicationState.Opened)
                  {
                     channel.Close();
                  }
                  else if (channel.State == CommunicationState.Faulted)
                  {
                     channel.Abort();
                  }
               }

               _connectionFailed = true;
               OnLogOnFailed();
            }
            else
            {
               LantavoTracer.TraceInfo("LogOn succeeded.");
               OnLogOnSuccessful(new LantavoLogOnSuccessfulEventArgs(result));
            }
         }

         // Cleared on every path that returns normally, so the next request or timer tick can try
         // again.
         _pendingOperation = false;

         return result;
      }

      private void TrySendWakeOnLanPacket(ILantavoClientConnectionSettingReadOnly connectionSetting)
      {
         if ((_clientSettingController.ServerType.IsOffline() == false) && (_wakeOnLanManager != null))
         {
            // A wake-on-LAN magic packet needs a six-byte MAC address; shorter, longer or missing
            // addresses skip sending.
            if ((connectionSetting.ServerMacAddress != null) && (connectionSetting.ServerMacAddress.Length == 6))
            {
               LantavoTracer.TraceInfo("Sending magic packet to {0}.", connectionSetting.ServerMacAddress.ByteArrayToHexString(":"));
               _wakeOnLanManager.WakeUpOverLan(connectionSetting.ServerMacAddress, null);
            }
            else
            {
               LantavoTracer.TraceInfo("Could not send magic packet, because no mac address is present.");
            }
         }
      }

      private void DoLogOff(bool inNewThread)
      {
         // prepare operation
         if (IsLoggedOn && (_pendingOperation == false))
         {
            _pendingOperation = true;
            if (inNewThread)
            {
               // process operation in new thread
               Task.Run(() => DoLogOffSync(true)).WaitNot("LantavoConnectionController." + nameof(DoLogOff));
            }
            else
            {
               // process operation in calling thread
               DoLogOffSync(false);
            }
         }
      }

      [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
      private void DoLogOffSync(bool inNewThread)
      {
         // log off
         Exception ex = null;
         try
         {
            // Only communication errors and timeouts are caught here. They are kept so the channel
            // is still closed and the state reset before the failure is reported.
            CommunicationContext.ExecuteNoCatch(service => service.ServiceLogOff(), "service.ServiceLogOff()");
         }
         catch (CommunicationException ce)
         {
            ex = ce;
         }
         catch (TimeoutException te)
         {
            ex = te;
         }

         // Closing runs whether or not ServiceLogOff succeeded, and its own errors are only
         // traced.
         try
         {
            // close the channel
            var channel = CommunicationContext.CommunicationChannel;
            if (channel != null)
            {
               if (channel.State == CommunicationState.Opened)
               {
                  channel.Close();
               }
               else if (channel.State == CommunicationState.Faulted)
               {
                  channel.Abort();
               }
            }
         }
         catch (Exception exception)
         {
            LantavoTracer.TraceException(exception);
         }

         // The client counts as logged off even when the server call failed.
         ExecuteActionDispatchedIfNecessary(inNewThread, () => IsLoggedOn = false);

         if (ex != null)
         {
            LantavoTracer.TraceException("LogOff failed with exception: {0}.", ex.MessageAndType());
            ExecuteActionDispatchedIfNecessary(inNewThread, () => ServerStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_DefaultLogOffException_Format), null));
            OnLogOffFailed();
         }
         else
         {
            LantavoTracer.TraceInfo("LogOff succeeded.");
            OnLogOffSuccessful();
         }

         // Reset last, after the events, so handlers cannot start a new operation while this one
         // is still finishing.
         _pendingOperation = false;
      }

      #endregion

      #region update server status

      [SuppressMessage("Gendarme.Rules.Performance", "PreferLdelemaAndStelemaRule")]
      private async Task UpdateServerStatusViaExecutionHelperAsync()
      {
         Tuple<string, object[]> serverStatusTextTuple;
         // Only a logged-on client asks the server. Otherwise the text comes from the last version
         // comparison, with the same rules as on close or fault.
         if (IsLoggedOn)
         {
            var result = await CommunicationContext.ExecuteAsync(service => service.ServiceGetStatus(), "service.ServiceGetStatus()");
            // A null reply is treated as no lines. Lines are joined with spaces, for example
            // "Ready" and "2 jobs" become "Ready 2 jobs".
            var lines = result ?? new string[] { };
            var content = string.Join(" ", lines);
            serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_LoggedOn_Format), new object[] { content });
         }
         else if (_versionMismatch != null && _versionMismatch.ServerNewer)
         {
            serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_ServerNewer_Format), new object[] { _versionMismatch.ServerVersion });
         }
         else if (_versionMismatch != null && _versionMismatch.ClientNewer)
         {
            serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_ClientNewer_Format), new object[] { _versionMismatch.ClientVersion });
         }
         else
         {
            serverStatusTextTuple = new Tuple<string, object[]>(nameof(LocalizedTexts.ServerStatus_Disconnected_Format), null);
         }

         await LantavoDispatcherHelper.RunNormalPriorityAsync(() => ServerStatusTextTuple = serverStatusTextTuple);
      }

      #endregion

      #region updatediffered

      /// <summary>
      /// Async void: callers do not wait for the preview callbacks or the log-off, and exceptions
      /// escape only outside the try block below.
      /// </summary>
      private async void HandleConnectionSettingUpdated(ILantavoClientConnectionSettingReadOnly connectionSetting, bool connectionValuesChanged)
      {
         if (IsLoggedOn)
         {
            if (!connectionValuesChanged)
            {
               TraceAutomatic(connectionSetting, "AutomaticLogOff - not logging off because connection values unchanged");
            }
            else
            {
               try
               {
                  TraceAutomatic(connectionSetting, "AutomaticLogOff - preparing logging off...");
                  // Callbacks run one after another. If one throws, the remaining callbacks and
                  // the log-off are skipped, and the client stays logged on.
                  foreach (var callbackPreviewLogOff in _previewLogOffCallbacks)
                  {
                     await callbackPreviewLogOff();
                  }

                  TraceAutomatic(connectionSetting, "AutomaticLogOff - logging off...");
                  LogOff();
               }
               catch (Exception ex)
               {
                  LantavoTracer.TraceException(ex);
               }
            }
         }

         // Checked again after the optional log-off. A client still logged on needs no reconnect,
         // and any other client starts the timer with the new setting.
         if (IsLoggedOn)
         {
            TraceAutomatic(connectionSetting, "AutomaticLogOn - not logging on because logged on");
         }
         else
         {
            StartReconnectTimer(connectionSetting);
         }
      }

      #endregion

      #region jobs

      private Task ReconnectTimerDoWorkAsync(CancellationToken cancellationToken)
      {
         // Raised on every tick, so the displayed attempt count follows the timer even when this
         // tick does not try to log on.
         OnPropertyChanged(nameof(ConnectionAttemptCounter));

         // The interlocked compare with 0 and 0 is an atomic read of the initialization counter;
         // any outstanding initialization blocks automatic log-on.
         if (!IsLoggedOn && !_pendingOperation && Interlocked.CompareExchange(ref _externalInitializationCounter, 0, 0) == 0)
         {
            var connectionSetting = ConnectionSetting;
            var switchToWorkingOfflineAt = _clientSettingController.MaximumReconnectIterationNumberBeforeWorkingOffline;
            // A negative maximum disables the switch. Example: with a maximum of 5, tick 6
            // switches, but only if the active setting is online and equals the setting stored for
            // working offline.
            if (_reconnectTimer.IterationNumber > switchToWorkingOfflineAt && switchToWorkingOfflineAt >= 0 && connectionSetting != null && !connectionSetting.WorkingOffline && connectionSetting.Equals(_clientSettingController.ConnectionSettingForWorkingOffline))
            {
               TraceAutomatic(connectionSetting, "AutomaticReconnect #{0} - switching to working offline...", _reconnectTimer.IterationNumber);
               _clientSettingController.ClientSetting.SetConnectionSettingWorkingOffline(connectionSetting.DisplayName, true);
               LantavoTracer.TraceInfo("Switched to working offline at reconnect attempt #{0}.", _reconnectTimer.IterationNumber);

               // Counting restarts from this tick, so ConnectionAttemptCounter shows 0 right after
               // the switch.
               _offsetConnectionAttemptCounter = _reconnectTimer.IterationNumber;
            }

            TraceAutomatic(connectionSetting, "AutomaticReconnect #{0} - logging on...", _reconnectTimer.IterationNumber);
            // Synchronous on the timer's thread. LogOn reads the active setting again, so after a
            // switch it uses the offline setting.
            LogOn();

            if (IsLoggedOn)
            {
               TraceAutomatic(connectionSetting, "AutomaticReconnect #{0} - logged on", _reconnectTimer.IterationNumber);
            }
            else
            {
               TraceAutomatic(connectionSetting, "AutomaticReconnect #{0} - not logged on", _reconnectTimer.IterationNumber);
            }
         }

         // Checked even when this tick did not try to log on, so a session opened elsewhere also
         // stops the timer and resets the count.
         if (IsLoggedOn)
         {
            _reconnectTimer.Stop();
            _offsetConnectionAttemptCounter = 0;
         }

         // All work above is synchronous, so a completed task satisfies the timer's asynchronous
         // worker signature.
         return LantavoTaskExtensions.CreateCompletedTask();
      }

      #endregion

      private static void TraceAutomatic(ILantavoClientConnectionSettingReadOnly connectionSetting, string issue, params object[] parameters)
      {
         // Prefixes each trace with the setting's display name, or "<null>" without a setting, so
         // automatic steps of different settings can be told apart.
         LantavoTracer.TraceDebug(LantavoTracer.Format("[ConnectionSetting: {0}] ", connectionSetting?.DisplayName ?? "<null>") + issue, parameters);
      }

      /// <summary>
      /// This service call back method will be hit when the server invokes this callback concerning a shutdown.
      /// </summary>
      /// <param name="reason">The reason.</param>
      public void ServiceCallbackInformAboutServerShutdown(LantavoShutdownReason reason)
      {
         LantavoTracer.TraceWarning("Received information about an upcoming server shutdown due to {0}.", reason);

         // Set before the log-off, so the close handler it triggers sees the pending shutdown and
         // does not restart reconnecting for ordinary clients.
         _shutdownPending = true;
         // The log-off waits for its reply, which the channel's reading thread (running this callback) has to read.
         DoLogOff(true);
         // Raised right after the log-off has been started, without waiting for it to finish.
         ServerShutdownPending.Raise(this, EventArgs.Empty);
      }

      private void Dispose(bool disposing)
      {
         // Repeated calls do nothing after the first.
         if (!_disposed)
         {
            if (disposing)
            {
               // Stopping the timer ends automatic log-on attempts. Setting _disposed makes later
               // close and fault notifications do nothing.
               _reconnectTimer.Stop();
            }

            _disposed = true;
         }
      }

      /// <summary>
      /// Releases unmanaged and - optionally - managed resources
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
   }
}
