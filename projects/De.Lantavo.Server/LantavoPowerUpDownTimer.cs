/*
 * Schedules the next power-up and power-down time from a per-weekday setting and raises
 * UpDownTimerElapsedEvent when one of two LantavoPowerSaveTimer instances fires with a positive
 * result. Any setting change stops both timers at once and starts a one-shot one-second delay
 * timer. When the delay ends, the times are recomputed and the timers restarted, but only if
 * activation is still requested. The activation flag, the scheduled times and all timer calls are
 * guarded by _lockTimer, which is also exposed through Lock. A power-down is scheduled only when
 * the next power-up follows it by at least five minutes.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Timers;
using De.DorraRo;
using De.DorraRo.Model;
using Microsoft.Win32;

namespace De.Lantavo.Server
{
  /// <summary>
  /// Carries which power mode fired and the local time at which the event was raised.
  /// </summary>
  public class LantavoPowerUpDownTimerElapsedEventArgs : EventArgs
  {
    public PowerModes PowerMode
    {
      get;
      private set;
    }

    public DateTime SignalTime
    {
      get;
      private set;
    }

    public LantavoPowerUpDownTimerElapsedEventArgs(PowerModes powerMode, DateTime signalTime)
    {
      PowerMode = powerMode;
      SignalTime = signalTime;
    }
  }

  public class LantavoPowerUpDownTimer : IDisposable
  {
    /// <summary>
    /// Last requested activation. The parameterless restart methods and both setting handlers reuse
    /// it, so a settings change never turns scheduling on or off.
    /// </summary>
    private bool _activate;

    private const int DAYS_PER_WEEK = 7;

    private readonly LantavoPowerSaveUpDownSetting _powerSaveUpDownSetting;

    /// <summary>
    /// The same object as the internal lock. Code that locks on it holds off restarts, the delayed
    /// start and elapsed handling.
    /// </summary>
    public object Lock
    {
      get
      {
        return _lockTimer;
      }
    }

    private readonly object _lockTimer = new object();
    /// <summary>
    /// The up timer is created with PowerModes.Resume and the down timer with
    /// PowerModes.StatusChange. Both report to the same elapsed handler.
    /// </summary>
    private readonly LantavoPowerSaveTimer _powerUpTimer = new LantavoPowerSaveTimer(PowerModes.Resume);
    private readonly LantavoPowerSaveTimer _powerDownTimer = new LantavoPowerSaveTimer(PowerModes.StatusChange);
    /// <summary>
    /// One-second delay used to batch setting changes. AutoReset is turned off in the constructor,
    /// so it fires once per Start.
    /// </summary>
    private readonly Timer _settingsChangedTimer = new Timer(1000);
    /// <summary>
    /// Null means nothing is scheduled. Both values are cleared on every stop and set again only by
    /// StartEventTimerInternal.
    /// </summary>
    private DateTime? _powerUpDateTime;
    private DateTime? _powerDownDateTime;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="powerSaveUpDownSetting">Power up/down setting</param>
    [LantavoTraceEntryExit]
    public LantavoPowerUpDownTimer(LantavoPowerSaveUpDownSetting powerSaveUpDownSetting)
    {
      if (powerSaveUpDownSetting == null)
      {
        throw new ArgumentNullException("powerSaveUpDownSetting");
      }

      // One-shot: each delayed restart produces at most one recomputation.
      _settingsChangedTimer.AutoReset = false;

      _powerSaveUpDownSetting = powerSaveUpDownSetting;

      // Event registration
      _powerSaveUpDownSetting.PowerSaveUpDownChanged += PowerSaveUpDownSetting_PowerSaveIdleChanged;
      // Both setting notifications end in RestartEventTimerDelayed with the current activation.
      _powerSaveUpDownSetting.PropertyChanged += PowerSaveUpDownSetting_PropertyChanged;

      _powerUpTimer.TimerElapsed += PowerUpDownTimer_TimerElapsed;
      _powerDownTimer.TimerElapsed += PowerUpDownTimer_TimerElapsed;

      _settingsChangedTimer.Elapsed += SettingsChangedTimer_Elapsed;
    }

    /// <summary>
    /// Starts event timer.
    /// </summary>
    [LantavoTraceEntryExit]
    public void RestartEventTimer()
    {
      lock (_lockTimer)
      {
        // Keeps the current activation; with it false, this only stops the timers.
        RestartEventTimerInternal(_activate);
      }
    }

    /// <summary>
    /// (Re-)Starts event timer.
    /// </summary>
    /// <param name="activate">Activate</param>
    [LantavoTraceEntryExit]
    public void RestartEventTimer(bool activate)
    {
      lock (_lockTimer)
      {
        // Stores the new activation, stops both timers and, if it is true, recomputes and starts
        // them at once.
        RestartEventTimerInternal(activate);
      }
    }

    /// <summary>
    /// (Re-)Starts event timer delayed, to avoid reactivation of stopped sleepmode.
    /// </summary>
    [LantavoTraceEntryExit]
    public void RestartEventTimerDelayed()
    {
      lock (_lockTimer)
      {
        // Stopping the delay timer first means repeated calls within one second push the start out
        // again, while the power timers are stopped right away.
        _settingsChangedTimer.Stop();

        StopEventTimerInternal();

        if (_activate)
        {
          _settingsChangedTimer.Start();
        }
      }
    }

    /// <summary>
    /// (Re-)Starts event timer delayed, to avoid reactivation of stopped sleepmode.
    /// </summary>
    /// <param name="activate">Activate</param>
    [LantavoTraceEntryExit]
    public void RestartEventTimerDelayed(bool activate)
    {
      lock (_lockTimer)
      {
        _settingsChangedTimer.Stop();

        // Same as the parameterless overload, but it also records the new activation. With false,
        // the timers stay stopped and no delayed start is queued.
        _activate = activate;

        StopEventTimerInternal();

        if (_activate)
        {
          _settingsChangedTimer.Start();
        }
      }
    }

    /// <summary>
    /// Stops event timer.
    /// </summary>
    [LantavoTraceEntryExit]
    public void StopEventTimer()
    {
      lock (_lockTimer)
      {
        // _activate is left unchanged, so a later settings change or parameterless restart starts
        // scheduling again.
        StopEventTimerInternal();
      }
    }

    public event EventHandler<LantavoPowerUpDownTimerElapsedEventArgs> UpDownTimerElapsedEvent;

    [LantavoTraceEntryExit]
    private void OnUpDownTimerElapsedEvent(LantavoPowerUpDownTimerElapsedEventArgs e)
    {
      UpDownTimerElapsedEvent.Raise(this, e);
    }


    [LantavoTraceEntryExit]
    private void SettingsChangedTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
      // System.Timers.Timer raises Elapsed on a thread-pool thread. _activate is checked again
      // under the lock because a deactivating call may have arrived during the delay.
      try
      {
        lock (_lockTimer)
        {
          if (_activate)
          {
            StartEventTimerInternal();
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    [LantavoTraceEntryExit]
    private void PowerSaveUpDownSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        // Any property change of the setting re-arms the timers after the delay with the current
        // activation.
        RestartEventTimerDelayed(_activate);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    [LantavoTraceEntryExit]
    private void PowerSaveUpDownSetting_PowerSaveIdleChanged(object sender, PropertyChangedEventArgs e)
    {
      try
      {
        RestartEventTimerDelayed(_activate);
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    [LantavoTraceEntryExit]
    private void PowerUpDownTimer_TimerElapsed(object sender, LantavoPowerSaveTimerEventArgs e)
    {
      try
      {
        if (e != null)
        {
          lock (_lockTimer)
          {
            // A false Result is only traced as canceled and raises nothing.
            if (e.Result)
            {
              LantavoTracer.TraceInfo(" elapsed: {0}", e.PowerMode);

              // Raised while _lockTimer is held. A subscriber on this thread can call the restart
              // methods because Monitor locks are reentrant.
              OnUpDownTimerElapsedEvent(new LantavoPowerUpDownTimerElapsedEventArgs(e.PowerMode, DateTime.Now));
            }
            else
            {
              LantavoTracer.TraceInfo(" canceled: {0}", e.PowerMode);
            }
          }
        }
      }
      catch (Exception ex)
      {
        LantavoTracer.TraceException(ex);
      }
    }

    [LantavoTraceEntryExit]
    private void RestartEventTimerInternal(bool activate)
    {
      _activate = activate;

      // Stopping always comes before starting, so old dates never survive into a new schedule.
      StopEventTimerInternal();

      if (_activate)
      {
        StartEventTimerInternal();
      }
    }

    [LantavoTraceEntryExit]
    private void StopEventTimerInternal()
    {
      _powerDownTimer.Stop();

      // The down date must be cleared here: StartEventTimerInternal sets it only when the
      // five-minute rule holds.
      _powerDownDateTime = null;

      _powerUpTimer.Stop();

      _powerUpDateTime = null;
    }

    [LantavoTraceEntryExit]
    private void StartEventTimerInternal()
    {
      _powerSaveUpDownSetting.DebugWrite();

      DateTime now = DateTime.Now;

      // Both searches use the same reference time, so they are compared against the same moment.
      _powerUpDateTime = NextPowerEventEntryInternal(true, now);

      if (_powerUpDateTime != null)
      {
        // calculate next PowerDown event
        DateTime? nextPowerDownDateTime = NextPowerEventEntryInternal(false, now);

        // Example: now Monday 20:00, next down Monday 22:00, next up Tuesday 07:00. The difference
        // is 9 h, so the down timer is armed. Example: now Monday 03:00, down Monday 22:00, up
        // Monday 07:00. The difference is negative, so only the up timer runs.
        if (nextPowerDownDateTime != null && _powerUpDateTime.Value - nextPowerDownDateTime.Value >= new TimeSpan(0, 5, 0))
        {
          _powerDownDateTime = nextPowerDownDateTime;
        }
      }

      LantavoTracer.TraceInfo("powerDownDateTime = " + (_powerDownDateTime != null ? _powerDownDateTime.Value.ToString(CultureInfo.InvariantCulture) : "<na>"));
      LantavoTracer.TraceInfo("powerUpDateTime = " + (_powerUpDateTime != null ? _powerUpDateTime.Value.ToString(CultureInfo.InvariantCulture) : "<na>"));

      // Without a power-up time neither timer starts, because the down date is only computed when
      // an up date exists.
      if (_powerUpDateTime != null)
      {
        _powerUpTimer.Start(_powerUpDateTime.Value);
      }

      if (_powerDownDateTime != null)
      {
        _powerDownTimer.Start(_powerDownDateTime.Value);
      }
    }

    [LantavoTraceEntryExit]
    private DateTime? NextPowerEventEntryInternal(bool wakeup, DateTime? referenceDateTime)
    {
      // Returns the earliest active entry time more than one minute after the reference, or null
      // when there is no reference or no active entry.
      DateTime? pcPowerFoundTime = null;

      if (referenceDateTime != null)
      {
        // determine start date
        DateTime date = referenceDateTime.Value.Date;

        DayOfWeek startDayOfWeek = referenceDateTime.Value.DayOfWeek;

        // DayOfWeek offset
        int dayOfWeekLoop = _powerSaveUpDownSetting.UseMondayForAllDaysOfWeek
          ? 2
          : DAYS_PER_WEEK + 1;

        for (int dayOfWeekOffset = 0; dayOfWeekOffset < dayOfWeekLoop; dayOfWeekOffset++)
        {
          // calculate current DayOfWeek (0...Sunday ... 6...Saturday)
          DayOfWeek currentDayOfWeek = (DayOfWeek)((dayOfWeekOffset + (int)startDayOfWeek) % DAYS_PER_WEEK);

          LantavoPowerUpDownEntry powerSaveUpDownEntry =
            _powerSaveUpDownSetting.UseMondayForAllDaysOfWeek
            ? _powerSaveUpDownSetting.PowerSaveUpDownEvents[DayOfWeek.Monday]
            : _powerSaveUpDownSetting.PowerSaveUpDownEvents[currentDayOfWeek];

          // Inactive days are skipped. Below, seconds and smaller parts are cut off by the tick
          // modulo, so 07:30:45 is scheduled as 07:30:00 on the offset day.
          if (powerSaveUpDownEntry.Active)
          {
            // Determine time of current entry
            TimeSpan powerEventTime = wakeup
                                      ? powerSaveUpDownEntry.PowerUp
                                      : powerSaveUpDownEntry.PowerDown;

            // avoid floating-point calculation
            TimeSpan powerEventTimePart = new TimeSpan(powerEventTime.Ticks - (powerEventTime.Ticks % TimeSpan.TicksPerMinute));

            // determine date time of next entry
            DateTime powerFoundTime = (date + powerEventTimePart).AddDays(dayOfWeekOffset);

            // ignore current
            if (powerFoundTime > referenceDateTime + new TimeSpan(0, 1, 0))
            {
              // set if not set yet or if time is smaller (earlier) than the saved one
              if (pcPowerFoundTime == null || powerFoundTime < pcPowerFoundTime)
              {
                // Only the smallest candidate is kept, while the loop still visits every offset. A
                // time within the next minute is skipped in favour of a later occurrence.
                pcPowerFoundTime = powerFoundTime;
              }
            }
          }
        }
      }

      return pcPowerFoundTime;
    }
    
    #region IDisposable implementation
    private bool _disposed;

    /// <summary>
    /// The setting events are unhooked first so no restart can be triggered while the timers are
    /// torn down. Each timer is then unhooked and disposed.
    /// </summary>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          // Event deregistration
          _powerSaveUpDownSetting.PowerSaveUpDownChanged -=

            PowerSaveUpDownSetting_PowerSaveIdleChanged;

          _powerSaveUpDownSetting.PropertyChanged -=

            PowerSaveUpDownSetting_PropertyChanged;

          if (_powerUpTimer != null)
          {
            _powerUpTimer.TimerElapsed -= PowerUpDownTimer_TimerElapsed;

            // disposes timer
            _powerUpTimer.Dispose();
          }

          if (_powerDownTimer != null)
          {
            _powerDownTimer.TimerElapsed -= PowerUpDownTimer_TimerElapsed;

            // disposes timer
            _powerDownTimer.Dispose();
          }

          if (_settingsChangedTimer != null)
          {
            _settingsChangedTimer.Elapsed -= SettingsChangedTimer_Elapsed;

            // disposes timer
            _settingsChangedTimer.Dispose();
          }
        }
      }

      // Set whether or not managed cleanup ran, so repeated Dispose calls do nothing.
      _disposed = true;
    }

    [LantavoTraceEntryExit]
    public void Dispose()
    {
      Dispose(true);

      // No finalizer is declared here, so this only stops finalization of any derived type.
      GC.SuppressFinalize(this);
    }
    #endregion

  }
}
