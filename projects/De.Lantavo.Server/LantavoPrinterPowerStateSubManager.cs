/*
 * Tracks the host printer's power state by deriving it from the printer's bidi state and activity
 * flags, and pushes each change to connected callback clients. Initialize must be called after
 * construction: it subscribes to target changes, hooks the current host printer's state objects
 * and computes the first value. Later, TargetChanged, State changes to "Activities" and BidiState
 * changes to "State" each recompute PrinterPowerState. Its setter raises PropertyChanged only on a
 * real change, which leads to InformClients. SetPrinterPowerState sends sleep or wake commands but
 * never assigns the property; the value changes only when the printer's state events trigger a
 * recomputation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;

namespace De.Lantavo.Server
{
  public sealed class LantavoPrinterPowerStateSubManager
    : INotifyPropertyChanged, IDisposable
  {
    #region fields
    private readonly ILantavoTargetManager _targetManager;
    private readonly ILantavoCallbackManager _callbackManager;

    /// <summary>
    /// The host printer to be observed.
    /// </summary>
    private LantavoInstalledPrinter _hostPrinter;

    /// <summary>
    /// Set only by Initialize. Until then, SetPrinterPowerState does nothing but log an error.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Property holding current printer PowerState.
    /// Shall only be changed under lock.
    /// </summary>
    private LantavoPrinterPowerState _printerPowerState;

    /// <summary>
    /// Held for the whole of Initialize and SetPrinterPowerState, and briefly by the
    /// PrinterPowerState getter.
    /// </summary>
    private readonly object _lock = new object();
    #endregion

    #region public members
    /// <summary>
    /// Identifies PrinterPowerState property
    /// </summary>
    public const string PrinterPowerStatePropertyName = "PrinterPowerState";

    /// <summary>
    /// Provides current printer power state.
    /// </summary>
    public LantavoPrinterPowerState PrinterPowerState
    {
      // The getter locks, so callbacks reading the state wait until a running Initialize or
      // SetPrinterPowerState has finished.
      get
      {
        lock (_lock)
        {
          return _printerPowerState;
        }
      }
      private set
      {
        // Assigning the same value, for example Unknown again, raises nothing, so clients are only
        // called on an actual transition.
        if (value != _printerPowerState)
        {
          LantavoTracer.TraceInfo("Printer power state changes from {0} to {1}", _printerPowerState, value);
          _printerPowerState = value;
          // Leads to This_PropertyChanged, which informs all clients.
          OnPropertyChanged(PrinterPowerStatePropertyName);
        }
      }
    }
    #endregion

    #region construtctor
    /// <summary>
    /// Constructor.
    /// </summary>
    [LantavoTraceEntryExit]
    public LantavoPrinterPowerStateSubManager(ILantavoTargetManager targetManager, ILantavoCallbackManager callbackManager)
    {
      // Both dependencies are required; each is used without further null checks.
      if (targetManager == null)
      {
        throw new ArgumentNullException("targetManager");
      }

      if (callbackManager == null)
      {
        throw new ArgumentNullException("callbackManager");
      }

      _targetManager = targetManager;
      _callbackManager = callbackManager;
      // Subscribing to its own event routes every power state change to InformClients.
      PropertyChanged += This_PropertyChanged;
    }

    #endregion

    #region public methods and properties

    /// <summary>
    /// Initializes submanager.
    /// Must be called after constructor before anything else is done.
    /// </summary>
    [LantavoTraceEntryExit]
    public void Initialize()
    {
      // Initialization runs under the lock, so SetPrinterPowerState cannot act on half-registered
      // state.
      lock (_lock)
      {
        // say 'yes'
        _initialized = true;

        _targetManager.TargetChanged += TargetManager_TargetChanged;

        // register initial host printer
        RegisterHostPrinter(_targetManager.HostPrinter);

        // get and set (with triggering callbackmgr propertychanged) current printerPowerstate
        PrinterPowerState = CalculatePrinterPowerState();
      }
    }

    /// <summary>
    /// Orders setting printer to new power state.
    /// But may fail, because not all power state transitions are supported.
    /// </summary>
    [LantavoTraceEntryExit]
    public void SetPrinterPowerState(LantavoPrinterPowerState newPrinterPowerState)
    {
      // say 'yes'
      bool success = true;

      lock (_lock)
      {
        if (_initialized)
        {
          // retrieve current value
          LantavoPrinterPowerState oldPrinterPowerState = PrinterPowerState;

          // From Cold (cold sleep), Warm (warm sleep) cannot be reached directly; the call returns without sending
          // a command.
          if (newPrinterPowerState == LantavoPrinterPowerState.Warm && oldPrinterPowerState == LantavoPrinterPowerState.Cold)
          {
            // Returning inside the lock statement still releases the lock. No command is sent for
            // a Cold to Warm request.
            success = false;
            LantavoTracer.TraceWarning("Power state cannot be switched from {0} to {1}.", oldPrinterPowerState, newPrinterPowerState);
            return;
          }

          // Requesting the current state only logs that both values are identical.
          if (newPrinterPowerState != oldPrinterPowerState)
          {
            // Commands are sent only when a host printer exists, is available and its Buzzy
            // activity bit is clear. Otherwise no command is sent, and newPrinterPowerState
            // becomes Unknown only for the trace below; the property itself is not changed.
            if (_targetManager.HostPrinter != null && _targetManager.HostPrinter.IsAvailable
            && ((_targetManager.HostPrinter).PrinterStateInfo.State.Activities & LantavoPrinterActivities.Buzzy) == 0)
            {
              // Idle maps to CancelSleep, Warm to WarmSleep and Cold to ColdSleep. Unknown or any
              // other value sends nothing, and success stays true.
              switch (newPrinterPowerState)
              {
                case LantavoPrinterPowerState.Idle:
                  LantavoTracer.TraceInfo("Call CancelSleep");
                  success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.CancelSleep);
                  break;

                case LantavoPrinterPowerState.Warm:
                  LantavoTracer.TraceInfo("Call WarmSleep");
                  success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.WarmSleep);
                  break;

                case LantavoPrinterPowerState.Cold:
                  LantavoTracer.TraceInfo("Call ColdSleep");
                  success = ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction.ColdSleep);
                  break;

                default:
                  break;
              }
            }
            else
            {
              if (_targetManager.HostPrinter == null)
              {
                LantavoTracer.TraceWarning("HostPrinter is null. New power state will be set to {0}.", LantavoPrinterPowerState.Unknown);
                newPrinterPowerState = LantavoPrinterPowerState.Unknown;
              }
              else
              {
                LantavoTracer.TraceInfo("HostPrinter is not available. New power state will be set to {0}.", LantavoPrinterPowerState.Unknown);
                newPrinterPowerState = LantavoPrinterPowerState.Unknown;
              }
            }

            // success reports only whether ExecuteHostPrinterAction threw, not whether the printer
            // reached the new state.
            if (success)
            {
              LantavoTracer.TraceInfo("Power state switch from {0} to {1} successfully initiated.", oldPrinterPowerState, newPrinterPowerState);
            }
            else
            {
              LantavoTracer.TraceWarning("Power State switch from {0} to {1} cannot be initiated.", oldPrinterPowerState, newPrinterPowerState);
            }
          }
          else
          {
            LantavoTracer.TraceInfo("Power State cannot be switched from {0} to {1}, because both values are identical.", oldPrinterPowerState, newPrinterPowerState);
          }
        }
        else
        {
          LantavoTracer.TraceError("PrinterPowerStateSubManager is not properly initialized.");
        }
      }
    }

    [LantavoTraceEntryExit]
    private void This_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        string propertyName = e.PropertyName;
        switch (propertyName)
        {
          // Only PrinterPowerState changes are forwarded; other property names are ignored.
          case PrinterPowerStatePropertyName:
            {
              InformClients();
            }
            break;

          default:
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    [LantavoTraceEntryExit]
    private void TargetManager_TargetChanged(object sender, LantavoTargetChangedEventArgs e)
    {
      try
      {
        // HostName and RemotePortNumber are ignored only as exact values. A combined value such as
        // HostName | HostPrinter fails the equality test and reaches the bit test, so the printer
        // is rehooked.
        LantavoTargetChangeTypes changeType = e.ChangeType;

        // a new host printer or a changed printer only
        // ignore server side change
        if (changeType == LantavoTargetChangeTypes.HostName || changeType == LantavoTargetChangeTypes.RemotePortNumber)
        {
          // ignore
        }
        else if ((changeType & (LantavoTargetChangeTypes.HostPrinter | LantavoTargetChangeTypes.Changed)) != 0)
        {
          // get hostPrinter registered on target manager
          RegisterHostPrinter(_targetManager.HostPrinter);

          // retrieve new powerstate
          PrinterPowerState = CalculatePrinterPowerState();
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void State_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        string propertyName = e.PropertyName;
        switch (propertyName)
        {
          // Only a change of the activity flags can move the state between Warm and Idle or into
          // Cold through flash writing, so other properties are ignored.
          case "Activities":
            {
              // retrieve new powerstate
              PrinterPowerState = CalculatePrinterPowerState();
            }
            break;

          default:
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void BidiState_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        string propertyName = e.PropertyName;
        switch (propertyName)
        {
          // A bidi state change can switch the printer to or from the unresponsive, Cold case.
          case "State":
            {
              // retrieve new powerstate
              PrinterPowerState = CalculatePrinterPowerState();
            }
            break;

          default:
            break;
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    private void InformClients()
    {
      try
      {
        // All client types are informed.
        IEnumerable<Guid> clientIds = _callbackManager.GetClientIds(LantavoClientTypes.All);

        if (clientIds.Any())
        {
          LantavoTracer.TraceInfo("inform clients");
        }

        foreach (Guid clientId in clientIds)
        {
          try
          {
            // Unreachable clients are logged and skipped. An InvalidOperationException from one
            // client is caught per client so the remaining clients are still informed; the outer
            // catch covers errors from GetClientIds.
            if (_callbackManager.TryPing(clientId))
            {
              _callbackManager.Execute(clientId,
                serviceCallback =>
                {
                  // The state is read through the locking getter when the callback runs, not
                  // captured beforehand.
                  serviceCallback.ServiceCallbackPrinterPowerStateChanged(PrinterPowerState);
                });
            }
            else
            {
              LantavoTracer.TraceError("client not reachable {0}", clientId);
            }
          }
          catch (InvalidOperationException ex)
          {
            LantavoTracer.TraceExceptionMessageAndType(ex, "callbackManager.Execute() failed");
          }
        }
      }
      catch (InvalidOperationException ex)
      {
        LantavoTracer.TraceExceptionMessageAndType(ex);
      }
    }

    [LantavoTraceEntryExit]
    private bool ExecuteHostPrinterAction(LantavoOpenApiExecuteFunction function)
    {
      // say 'no'
      bool success = false;

      try
      {
        _targetManager.ExecuteHostPrinterAction(function, 0);
        // Reached only if the target manager call did not throw.
        success = true;
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }

      return success;
    }

    [LantavoTraceEntryExit]
    private LantavoPrinterPowerState CalculatePrinterPowerState()
    {
      // Stays Unknown when there is no host printer.
      LantavoPrinterPowerState state = LantavoPrinterPowerState.Unknown;

      LantavoPrinterStateInfo stateInfo = _hostPrinter?.PrinterStateInfo;
      // The checks run in priority order: unresponsive bidi state, then WritingFlashRom, then
      // PrintEngineAsleep. For example, activities with both WritingFlashRom and PrintEngineAsleep
      // set give Cold.
      if (stateInfo != null)
      {
        // If printer is unresponsive - like cold sleep
        if (stateInfo.BidiState.State == LantavoBidiState.BidiOnUnresponsive)
        {
          state = LantavoPrinterPowerState.Cold;
        }
        // else if update is ongoing - like cold sleep
        else if ((stateInfo.State.Activities & LantavoPrinterActivities.WritingFlashRom) != 0)
        {
          state = LantavoPrinterPowerState.Cold;
        }
        // else if print engine is asleep - like warm sleep
        else if ((stateInfo.State.Activities & LantavoPrinterActivities.PrintEngineAsleep) != 0)
        {
          state = LantavoPrinterPowerState.Warm;
        }
        // else - awake (idle)
        else
        {
          state = LantavoPrinterPowerState.Idle;
        }
      }

      return state;
    }

    [LantavoTraceEntryExit]
    private void RegisterHostPrinter(LantavoInstalledPrinter hostPrinter)
    {
      // The old printer's handlers are removed before replacing it so its events no longer
      // recompute the state. Passing the same printer unhooks and rehooks it without double
      // subscription.
      if (_hostPrinter != null)
      {
        _hostPrinter.PrinterStateInfo.BidiState.PropertyChanged -= BidiState_PropertyChanged;
        _hostPrinter.PrinterStateInfo.State.PropertyChanged -= State_PropertyChanged;
      }

      _hostPrinter = hostPrinter;

      if (_hostPrinter != null)
      {
        _hostPrinter.PrinterStateInfo.BidiState.PropertyChanged += BidiState_PropertyChanged;
        _hostPrinter.PrinterStateInfo.State.PropertyChanged += State_PropertyChanged;
      }
    }
    #endregion

    #region INotifyPropertyChanged implementation
    /// <summary>
    /// Occurs if a property of this class has been changed.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises the <see cref="PropertyChanged"/> event if needed.
    /// </summary>
    /// <param name="propertyName">(optional) The name of the property that
    /// changed.</param>
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged.Raise(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    #region IDisposable implementation
    private bool _disposed;

    /// <summary>
    /// Managed cleanup detaches from the target manager and, through RegisterHostPrinter(null),
    /// from the host printer's state objects.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          if (_targetManager != null)
          {
            _targetManager.TargetChanged -= TargetManager_TargetChanged;
          }

          RegisterHostPrinter(null);
        }
      }

      // Set even without managed cleanup, so later Dispose calls do nothing.
      _disposed = true;
    }

    [LantavoTraceEntryExit]
    public void Dispose()
    {
      Dispose(true);

      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
