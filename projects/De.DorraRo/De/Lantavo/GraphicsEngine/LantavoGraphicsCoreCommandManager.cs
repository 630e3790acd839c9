using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using De.DorraRo;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// The queue of graphics engine commands. Commands wait here, ordered by
    /// <see cref="LantavoGffCommand.CompareTo"/> and, among equals, in the order they came, until
    /// the <see cref="LantavoGraphicsCoreManager"/> has a free core for them (commands added before
    /// <see cref="Initialize"/> wait for it). The queue is tried
    /// again whenever a core finishes, fails or gets ready, and once a second while commands wait.
    /// </summary>
    public class LantavoGraphicsCoreCommandManager : ILantavoGraphicsCoreCommandManager, IDisposable
    {
        #region Fields

        private const int RetryInterval = 1000;

        private readonly object _lock = new object();
        private readonly List<QueueEntry> _queue = new List<QueueEntry>();
        private readonly Timer _retryTimer;
        private LantavoGraphicsCoreManager _coreManager;
        private long _nextReferenceId;
        private long _nextSequence;
        private bool _processing;
        private bool _processAgain;
        private bool _disposed;

        #endregion

        #region Ctor

        /// <summary>
        /// Creates a command manager; the cores start with <see cref="Initialize"/>.
        /// </summary>
        public LantavoGraphicsCoreCommandManager()
        {
            this._retryTimer = new Timer(x => this.ProcessQueue(), null, Timeout.Infinite, Timeout.Infinite);
        }

        #endregion

        #region Events

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        public event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandCanceled;

        public event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>Raised for each page file of a multipage PostScript separation.</summary>
        public event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        #endregion

        #region Properties

        /// <summary>The number of commands waiting in the queue.</summary>
        public int QueuedCommandsCount
        {
            get { lock (this._lock) return this._queue.Count; }
        }

        /// <summary>The queued commands, the next one first.</summary>
        public IList<LantavoGffCommand> QueuedCommands
        {
            get { lock (this._lock) return this._queue.Select(x => x.Command).ToList(); }
        }

        #endregion

        #region Methods

        [LantavoTraceEntryExit]
        public void Initialize(int numberOfGraphicsEnginesToUse, bool killIdleGraphicsEngines, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx)
        {
            this.CheckDisposed();
            lock (this._lock)
            {
                if (this._coreManager != null)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, this.GetType().FullName));
                }
            }
            var coreManager = new LantavoGraphicsCoreManager(string.Format(CultureInfo.InvariantCulture, "LantavoGff{0}", Process.GetCurrentProcess().Id));
            try
            {
                coreManager.ExecutingCommandFinished += this.CoreManager_ExecutingCommandFinished;
                coreManager.ExecutingCommandError += this.CoreManager_ExecutingCommandError;
                coreManager.ExecutingCommandMultipagePs += this.CoreManager_ExecutingCommandMultipagePs;
                coreManager.CoreInitialized += this.CoreManager_CoreInitialized;
                coreManager.ScannerStatusReceived += this.CoreManager_ScannerStatusReceived;
                coreManager.Initialize(numberOfGraphicsEnginesToUse, killIdleGraphicsEngines, graphicsEngineDataPath, graphicsEngineDebugPath, verbose, maximumTextRenderSize, useCheckGamutEx);
                lock (this._lock)
                {
                    this._coreManager = coreManager;
                }
                coreManager = null;
            }
            finally
            {
                coreManager?.Dispose();
            }
            this.ProcessQueue();
        }

        [LantavoTraceEntryExit]
        public void AddCommandFromParameter(LantavoGffCommandParameter commandParameter)
        {
            if (commandParameter == null) throw new ArgumentNullException(nameof(commandParameter));
            this.CheckDisposed();
            lock (this._lock)
            {
                var command = new LantavoGffCommand(commandParameter, Interlocked.Increment(ref this._nextReferenceId));
                this.Enqueue(new QueueEntry(command, this._nextSequence++));
                LantavoTracer.TraceDebug("Queued graphics engine command {0}, {1} waiting", command, this._queue.Count);
            }
            this.ProcessQueue();
        }

        [LantavoTraceEntryExit]
        public int ClearAllCommands(Func<LantavoGffCommand, bool> condition)
        {
            if (condition == null) throw new ArgumentNullException(nameof(condition));
            List<LantavoGffCommand> removed;
            lock (this._lock)
            {
                removed = this._queue.Where(x => condition(x.Command)).Select(x => x.Command).ToList();
                this._queue.RemoveAll(x => removed.Contains(x.Command));
            }
            foreach (var command in removed)
            {
                this.ExecutingCommandCanceled.Raise(this, new LantavoExecutingCommandEventArgs(command.CommandParameter, null));
            }
            return removed.Count;
        }

        [LantavoTraceEntryExit]
        public void RequestCoreForScanner()
        {
            this.CheckDisposed();
            LantavoGraphicsCoreManager coreManager;
            lock (this._lock)
            {
                this.CheckInitialized();
                coreManager = this._coreManager;
            }
            coreManager.RequestCoreForScanner();
        }

        [LantavoTraceEntryExit]
        public void StopEngine()
        {
            LantavoGraphicsCoreManager coreManager;
            lock (this._lock)
            {
                coreManager = this._coreManager;
                this._coreManager = null;
            }
            this.ClearAllCommands(x => true);
            if (coreManager != null)
            {
                coreManager.ExecutingCommandFinished -= this.CoreManager_ExecutingCommandFinished;
                coreManager.ExecutingCommandError -= this.CoreManager_ExecutingCommandError;
                coreManager.ExecutingCommandMultipagePs -= this.CoreManager_ExecutingCommandMultipagePs;
                coreManager.CoreInitialized -= this.CoreManager_CoreInitialized;
                coreManager.ScannerStatusReceived -= this.CoreManager_ScannerStatusReceived;
                coreManager.Dispose();
            }
        }

        /// <summary>
        /// Puts an entry behind every entry that runs before it or at the same time, so that equal
        /// commands keep their order.
        /// </summary>
        private void Enqueue(QueueEntry entry)
        {
            int index = this._queue.FindIndex(x => x.CompareTo(entry) > 0);
            this._queue.Insert(index < 0 ? this._queue.Count : index, entry);
        }

        /// <summary>
        /// Starts queued commands in order as long as the core manager takes them. Commands for
        /// the scanner core and for the pool cores wait for different cores, so a refused command
        /// holds back only the later commands of its own kind.
        /// </summary>
        private void ProcessQueue()
        {
            lock (this._lock)
            {
                if (this._processing)
                {
                    this._processAgain = true;
                    return;
                }
                this._processing = true;
            }
            try
            {
                bool again;
                do
                {
                    LantavoGraphicsCoreManager coreManager;
                    List<QueueEntry> candidates;
                    lock (this._lock)
                    {
                        this._processAgain = false;
                        coreManager = this._coreManager;
                        candidates = this._queue.ToList();
                    }
                    if (coreManager == null)
                    {
                        break;
                    }
                    bool poolRefused = false, scannerCoreRefused = false;
                    foreach (var entry in candidates)
                    {
                        bool forScanner = IsScannerCoreCommand(entry.Command);
                        if (forScanner ? scannerCoreRefused : poolRefused)
                        {
                            continue;
                        }
                        lock (this._lock)
                        {
                            if (!this._queue.Remove(entry))
                            {
                                continue;
                            }
                        }
                        bool started = false;
                        try
                        {
                            started = coreManager.StartGffCommand(entry.Command);
                        }
                        catch (ObjectDisposedException)
                        {
                            LantavoTracer.TraceInfo("Graphics engine stopped while starting {0}", entry.Command);
                        }
                        catch (Exception e)
                        {
                            LantavoTracer.TraceException(e);
                        }
                        if (!started)
                        {
                            lock (this._lock)
                            {
                                this.Enqueue(entry);
                            }
                            if (forScanner) scannerCoreRefused = true; else poolRefused = true;
                        }
                    }
                    lock (this._lock)
                    {
                        again = this._processAgain;
                    }
                }
                while (again);
            }
            finally
            {
                lock (this._lock)
                {
                    this._processing = false;
                    if (!this._disposed)
                    {
                        this._retryTimer.Change(this._queue.Count > 0 && this._coreManager != null ? RetryInterval : Timeout.Infinite, Timeout.Infinite);
                    }
                }
            }
        }

        /// <summary>
        /// Scan and scanner commands run on the core reserved for the scanner.
        /// </summary>
        private static bool IsScannerCoreCommand(LantavoGffCommand command)
        {
            switch (command.CommandType)
            {
                case LantavoGffCommandType.Scan:
                case LantavoGffCommandType.ScannerCommand:
                case LantavoGffCommandType.InteractiveScan:
                case LantavoGffCommandType.CreateTemplate:
                    return true;
                default:
                    return false;
            }
        }

        private void CheckInitialized()
        {
            if (this._coreManager == null)
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, this.GetType().FullName));
            }
        }

        private void CheckDisposed()
        {
            if (this._disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }

        private void CoreManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs e)
        {
            this.ExecutingCommandFinished.Raise(this, e);
            this.ProcessQueue();
        }

        private void CoreManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs e)
        {
            this.ExecutingCommandError.Raise(this, e);
            this.ProcessQueue();
        }

        private void CoreManager_ExecutingCommandMultipagePs(object sender, LantavoExecutingCommandMultipagePsEventArgs e)
        {
            this.ExecutingCommandMultipagePs.Raise(this, e);
        }

        private void CoreManager_CoreInitialized(object sender, EventArgs e)
        {
            this.ProcessQueue();
        }

        private void CoreManager_ScannerStatusReceived(object sender, LantavoScannerStatusEventArgs e)
        {
            this.ScannerStatusReceived.Raise(this, e);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            lock (this._lock)
            {
                if (this._disposed)
                {
                    return;
                }
                this._disposed = true;
            }
            this._retryTimer.Dispose();
            this.StopEngine();
        }

        #endregion

        /// <summary>
        /// A queued command with the number of its arrival.
        /// </summary>
        private sealed class QueueEntry : IComparable<QueueEntry>
        {
            public QueueEntry(LantavoGffCommand command, long sequence)
            {
                this.Command = command;
                this.Sequence = sequence;
            }

            public LantavoGffCommand Command { get; }

            public long Sequence { get; }

            public int CompareTo(QueueEntry other)
            {
                int result = this.Command.CompareTo(other.Command);
                return result != 0 ? result : this.Sequence.CompareTo(other.Sequence);
            }
        }
    }
}
