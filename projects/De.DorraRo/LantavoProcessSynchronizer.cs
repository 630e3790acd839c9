namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    /// <summary>
    /// A process of numbered sub-processes that arrive in any order and run one after another in
    /// the order of their numbers (1, 2, 3, ...). It starts paused; once unpaused it runs its
    /// starting task, then each sub-process as soon as its number is due, and after the final
    /// sub-process (or the first that throws) its completing task.
    /// </summary>
    public class LantavoProcessSynchronizer<TKey>
    {
        private readonly object _syncRoot = new object();
        private readonly SortedDictionary<int, Action> _pendingSubProcesses = new SortedDictionary<int, Action>();
        private readonly Func<Action, Task> _executor;
        private readonly Func<LantavoProcessSynchronizer<TKey>, Task> _startingTask;
        private readonly Func<LantavoProcessSynchronizer<TKey>, Task> _completingTask;
        private readonly List<TKey> _blockingProcesses;
        private int _nextOrderNumber = 1;
        private int? _finalOrderNumber;
        private bool _started;
        private bool _running;

        /// <param name="concurrent">True: the process runs beside the blocking processes and does not wait for them.</param>
        /// <param name="blockingProcesses">The keys of processes this one relates to (e.g. earlier interactions on the same file).</param>
        /// <param name="executor">Runs a sub-process (e.g. on a dispatcher); null runs it on the thread pool.</param>
        /// <param name="startingTask">Runs once before the first sub-process; may be null.</param>
        /// <param name="completingTask">Runs once when the process ends; may be null.</param>
        protected LantavoProcessSynchronizer(bool concurrent, IEnumerable<TKey> blockingProcesses, Func<Action, Task> executor,
            Func<LantavoProcessSynchronizer<TKey>, Task> startingTask, Func<LantavoProcessSynchronizer<TKey>, Task> completingTask)
        {
            this.IsConcurrent = concurrent;
            this._blockingProcesses = (blockingProcesses ?? Enumerable.Empty<TKey>()).ToList();
            this.BlockingProcesses = this._blockingProcesses.AsReadOnly();
            this._executor = executor;
            this._startingTask = startingTask;
            this._completingTask = completingTask;
            this.IsProcessPaused = true;
        }

        public bool IsConcurrent { get; }

        public IReadOnlyCollection<TKey> BlockingProcesses { get; }

        public bool IsProcessPaused { get; private set; }

        public bool IsProcessCompleted { get; private set; }

        /// <summary>
        /// The exception that ended the process (of the starting task or a sub-process), else null.
        /// </summary>
        public Exception ProcessException { get; private set; }

        /// <summary>
        /// The number of the sub-process that threw (0: the starting task).
        /// </summary>
        public int ProcessExceptionOrderNumber { get; private set; }

        /// <summary>
        /// Pauses or resumes the process; false when it is in that state already or has ended.
        /// </summary>
        public bool TrySetProcessPaused(bool paused)
        {
            lock (this._syncRoot)
            {
                if (this.IsProcessCompleted || this.IsProcessPaused == paused)
                {
                    return false;
                }

                this.IsProcessPaused = paused;
            }

            this.Pump();
            return true;
        }

        /// <summary>
        /// Drops a process from the blocking processes (e.g. because it ended); once this process has ended only
        /// with <paramref name="force"/>. Returns whether it was dropped.
        /// </summary>
        public bool RemoveBlocker(TKey blockingProcess, bool force)
        {
            lock (this._syncRoot)
            {
                return (force || !this.IsProcessCompleted) && this._blockingProcesses.Remove(blockingProcess);
            }
        }

        /// <summary>
        /// Adds a sub-process; false when the process has ended, the number is taken or already
        /// passed, or lies beyond the final sub-process.
        /// </summary>
        protected bool AddSubProcess(bool isFinalSubProcess, int orderNumber, Action action)
        {
            lock (this._syncRoot)
            {
                if (this.IsProcessCompleted || orderNumber < this._nextOrderNumber || this._pendingSubProcesses.ContainsKey(orderNumber)
                    || orderNumber > (this._finalOrderNumber ?? int.MaxValue)
                    || (isFinalSubProcess && this._pendingSubProcesses.Keys.Any(number => number > orderNumber)))
                {
                    return false;
                }

                this._pendingSubProcesses.Add(orderNumber, action ?? (() => { }));
                if (isFinalSubProcess)
                {
                    this._finalOrderNumber = orderNumber;
                }
            }

            this.Pump();
            return true;
        }

        private void Pump()
        {
            lock (this._syncRoot)
            {
                if (this._running || this.IsProcessPaused || this.IsProcessCompleted)
                {
                    return;
                }

                this._running = true;
            }

            Task.Run(this.RunAsync);
        }

        private async Task RunAsync()
        {
            bool complete = false;
            try
            {
                if (!this._started)
                {
                    this._started = true;
                    if (this._startingTask != null && !await this.TryRunAsync(0, () => this._startingTask(this)))
                    {
                        complete = true;
                        return;
                    }
                }

                while (true)
                {
                    int orderNumber;
                    Action action;
                    lock (this._syncRoot)
                    {
                        orderNumber = this._nextOrderNumber;
                        if (this.IsProcessPaused || !this._pendingSubProcesses.TryGetValue(orderNumber, out action))
                        {
                            this._running = false;
                            return;
                        }

                        this._pendingSubProcesses.Remove(orderNumber);
                        this._nextOrderNumber++;
                    }

                    if (!await this.TryRunAsync(orderNumber, () => this._executor != null ? this._executor(action) : Task.Run(action))
                        || orderNumber == this._finalOrderNumber)
                    {
                        complete = true;
                        return;
                    }
                }
            }
            finally
            {
                if (complete)
                {
                    await this.CompleteAsync();
                }
            }
        }

        private async Task<bool> TryRunAsync(int orderNumber, Func<Task> run)
        {
            try
            {
                await (run() ?? Task.FromResult(0));
                return true;
            }
            catch (Exception ex)
            {
                this.ProcessException = ex;
                this.ProcessExceptionOrderNumber = orderNumber;
                return false;
            }
        }

        private async Task CompleteAsync()
        {
            lock (this._syncRoot)
            {
                this.IsProcessCompleted = true;
                this._pendingSubProcesses.Clear();
                this._running = false;
            }

            try
            {
                if (this._completingTask != null)
                {
                    await this._completingTask(this);
                }
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "The completing task of the process failed.");
            }
        }
    }
}
