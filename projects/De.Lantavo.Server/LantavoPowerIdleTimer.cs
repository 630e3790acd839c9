using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server
{
  /// <summary>
  /// Watches the time without activity and steps the printer power state down: after the idle time of a state
  /// (the setting's idle event when it is active, else the given timeout) the state is reached and
  /// IdleTimerElapsedEvent tells it. The latest activity is the later of the last activity set here and the one
  /// the activity source gives.
  /// </summary>
  public sealed class LantavoPowerIdleTimer : IDisposable
  {
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan StartDelay = TimeSpan.FromMinutes(1);

    private readonly object _lockTimer = new object();
    private readonly LantavoPowerSaveSetting _powerSaveSetting;
    private readonly IDictionary<LantavoPrinterPowerState, TimeSpan> _timeouts;
    private readonly Func<DateTime> _latestActivity;
    private readonly Timer _timer;
    private LantavoPrinterPowerState _printerPowerState = LantavoPrinterPowerState.Idle;
    private DateTime _lastActivityDateTime = DateTime.Now;
    private bool _activate;
    private bool _disposed;

    /// <summary>
    /// Creates the timer; timeouts names the states it steps down to, in their order, with their default idle times.
    /// </summary>
    public LantavoPowerIdleTimer(LantavoPowerSaveSetting powerSaveSetting, IDictionary<LantavoPrinterPowerState, TimeSpan> timeouts, Func<DateTime> latestActivity)
    {
      if (powerSaveSetting == null) throw new ArgumentNullException("powerSaveSetting");
      if (timeouts == null) throw new ArgumentNullException("timeouts");
      if (latestActivity == null) throw new ArgumentNullException("latestActivity");

      _powerSaveSetting = powerSaveSetting;
      _timeouts = timeouts;
      _latestActivity = latestActivity;
      _timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Raised when the idle time of a state elapsed.
    /// </summary>
    public event EventHandler<LantavoPowerIdleTimerElapsedEventArgs> IdleTimerElapsedEvent;

    /// <summary>
    /// The timer lock, so callers can keep their own steps atomic with restarts.
    /// </summary>
    public object Lock
    {
      get { return _lockTimer; }
    }

    /// <summary>
    /// The last activity known to the timer.
    /// </summary>
    public DateTime LastActivityDateTime
    {
      get { lock (_lockTimer) { return _lastActivityDateTime; } }
      set { lock (_lockTimer) { _lastActivityDateTime = value; } }
    }

    public void SetLastActivityDateTimeToNow()
    {
      LastActivityDateTime = DateTime.Now;
    }

    /// <summary>
    /// Restarts the timer from the current state with its activation unchanged.
    /// </summary>
    public void RestartIdleTimer()
    {
      lock (_lockTimer)
      {
        Restart(_printerPowerState, _activate, TimeSpan.Zero);
      }
    }

    /// <summary>
    /// Restarts an active timer from the given state.
    /// </summary>
    public void RestartIdleTimer(LantavoPrinterPowerState printerPowerState)
    {
      lock (_lockTimer)
      {
        Restart(printerPowerState, _activate, TimeSpan.Zero);
      }
    }

    /// <summary>
    /// Starts (true) or stops (false) the timer.
    /// </summary>
    public void RestartIdleTimer(bool activate)
    {
      lock (_lockTimer)
      {
        Restart(_printerPowerState, activate, TimeSpan.Zero);
      }
    }

    /// <summary>
    /// Starts (true) the timer after a delay, or stops (false) it.
    /// </summary>
    public void RestartIdleTimerDelayed(bool activate)
    {
      lock (_lockTimer)
      {
        Restart(_printerPowerState, activate, StartDelay);
      }
    }

    public void Dispose()
    {
      lock (_lockTimer)
      {
        if (!_disposed)
        {
          _disposed = true;
          _timer.Dispose();
        }
      }
    }

    private void Restart(LantavoPrinterPowerState printerPowerState, bool activate, TimeSpan delay)
    {
      if (_disposed)
      {
        throw new ObjectDisposedException(GetType().FullName);
      }

      _printerPowerState = printerPowerState;
      _activate = activate;
      if (activate)
      {
        _lastActivityDateTime = DateTime.Now;
        _timer.Change(delay, CheckInterval);
      }
      else
      {
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
      }
    }

    /// <summary>
    /// The idle time after which a state is reached; null when the state's idle event is switched off.
    /// </summary>
    private TimeSpan? GetIdleTime(LantavoPrinterPowerState printerPowerState)
    {
      LantavoPowerIdleEntry idleEntry;
      if (_powerSaveSetting.PowerSaveIdleEvents != null && _powerSaveSetting.PowerSaveIdleEvents.TryGetValue(printerPowerState, out idleEntry))
      {
        return idleEntry.Active ? idleEntry.IdleTime : (TimeSpan?)null;
      }

      return _timeouts[printerPowerState];
    }

    private void TimerCallback(object state)
    {
      LantavoPowerIdleTimerElapsedEventArgs elapsed = null;
      try
      {
        lock (_lockTimer)
        {
          if (_disposed || !_activate)
          {
            return;
          }

          var latestActivity = _latestActivity();
          if (latestActivity > _lastActivityDateTime)
          {
            _lastActivityDateTime = latestActivity;
          }

          var idle = DateTime.Now - _lastActivityDateTime;
          var states = _timeouts.Keys.ToList();
          // The next state is the first one after the current one; from Idle (or any state not named) it is the first.
          var next = states.SkipWhile(x => x != _printerPowerState).Skip(1).Concat(states.Contains(_printerPowerState) ? Enumerable.Empty<LantavoPrinterPowerState>() : states)
            .Select(x => new { State = x, IdleTime = GetIdleTime(x) })
            .FirstOrDefault(x => x.IdleTime.HasValue);
          if (next != null && idle >= next.IdleTime.Value)
          {
            _printerPowerState = next.State;
            elapsed = new LantavoPowerIdleTimerElapsedEventArgs(next.State, DateTime.Now);
          }
        }

        if (elapsed != null)
        {
          IdleTimerElapsedEvent.Raise(this, elapsed);
        }
      }
      catch (Exception e)
      {
        LantavoTracer.TraceException(e);
      }
    }
  }
}
