using System;
using System.Runtime.InteropServices;
using System.Threading;
using De.DorraRo;
using Microsoft.Win32;

namespace De.Lantavo.Server
{
  /// <summary>
  /// A one-shot timer for one power mode: it elapses at the time it was started for, or is cancelled by Stop.
  /// Either way TimerElapsed tells the end (Result true when elapsed, false when cancelled).
  /// </summary>
  public sealed class LantavoPowerSaveTimer : IDisposable
  {
    private readonly PowerModes _powerMode;
    private readonly object _lockTimer = new object();
    private readonly Timer _timer;
    private bool _running;
    private bool _disposed;

    public LantavoPowerSaveTimer(PowerModes powerMode)
    {
      _powerMode = powerMode;
      _timer = new Timer(TimerCallback, null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Raised when the timer elapsed or was cancelled.
    /// </summary>
    public event EventHandler<LantavoPowerSaveTimerEventArgs> TimerElapsed;

    /// <summary>
    /// Starts the timer to elapse at the given local time; a time in the past elapses at once. A running timer is
    /// cancelled first.
    /// </summary>
    public void Start(DateTime dueTime)
    {
      Stop();
      lock (_lockTimer)
      {
        if (_disposed)
        {
          throw new ObjectDisposedException(GetType().FullName);
        }

        var dueIn = dueTime - DateTime.Now;
        _running = true;
        _timer.Change(dueIn > TimeSpan.Zero ? (long)Math.Min(dueIn.TotalMilliseconds, uint.MaxValue - 1L) : 0L, Timeout.Infinite);
      }
    }

    /// <summary>
    /// Cancels a running timer.
    /// </summary>
    public void Stop()
    {
      lock (_lockTimer)
      {
        if (!_running || _disposed)
        {
          return;
        }

        _running = false;
        _timer.Change(Timeout.Infinite, Timeout.Infinite);
      }

      TimerElapsed.Raise(this, new LantavoPowerSaveTimerEventArgs(_powerMode, false));
    }

    /// <summary>
    /// Puts the machine into suspend (sleep); returns when it resumed. Where the system offers no suspend, this is
    /// traced and nothing happens.
    /// </summary>
    public static void SetSuspendState()
    {
      try
      {
        if (!NativeMethods.SetSuspendState(false, false, false))
        {
          LantavoTracer.TraceWarning("Suspend failed with error {0}.", Marshal.GetLastWin32Error());
        }
      }
      catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
      {
        LantavoTracer.TraceWarning("Suspend is not available on this system: {0}", e.Message);
      }
    }

    public void Dispose()
    {
      lock (_lockTimer)
      {
        if (_disposed)
        {
          return;
        }

        _disposed = true;
        _running = false;
        _timer.Dispose();
      }
    }

    private void TimerCallback(object state)
    {
      lock (_lockTimer)
      {
        if (!_running || _disposed)
        {
          return;
        }

        _running = false;
      }

      TimerElapsed.Raise(this, new LantavoPowerSaveTimerEventArgs(_powerMode, true));
    }

    private static class NativeMethods
    {
      [DllImport("powrprof.dll", SetLastError = true)]
      [return: MarshalAs(UnmanagedType.Bool)]
      public static extern bool SetSuspendState([MarshalAs(UnmanagedType.Bool)] bool hibernate, [MarshalAs(UnmanagedType.Bool)] bool forceCritical, [MarshalAs(UnmanagedType.Bool)] bool disableWakeEvent);
    }
  }
}
