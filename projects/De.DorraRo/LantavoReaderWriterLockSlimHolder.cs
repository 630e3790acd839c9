namespace De.DorraRo
{
    using System;
    using System.Threading;

    /// <summary>
    /// Holds a <see cref="ReaderWriterLockSlim"/> and enters it for a using block.
    /// </summary>
    public sealed class LantavoReaderWriterLockSlimHolder : IDisposable
    {
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

        /// <summary>
        /// Enters the lock in the mode; disposing the result exits it.
        /// </summary>
        public LantavoEnteredLock EnteredLockWrapper(LantavoReaderWriterLockSlimMode mode)
        {
            Enter(this._lock, mode);
            return new LantavoEnteredLock(this._lock, mode);
        }

        public void Dispose()
        {
            this._lock.Dispose();
        }

        private static void Enter(ReaderWriterLockSlim rwLock, LantavoReaderWriterLockSlimMode mode)
        {
            switch (mode)
            {
                case LantavoReaderWriterLockSlimMode.Read:
                    rwLock.EnterReadLock();
                    break;
                case LantavoReaderWriterLockSlimMode.UpgradeableRead:
                    rwLock.EnterUpgradeableReadLock();
                    break;
                default:
                    rwLock.EnterWriteLock();
                    break;
            }
        }

        private static void Exit(ReaderWriterLockSlim rwLock, LantavoReaderWriterLockSlimMode mode)
        {
            switch (mode)
            {
                case LantavoReaderWriterLockSlimMode.Read:
                    rwLock.ExitReadLock();
                    break;
                case LantavoReaderWriterLockSlimMode.UpgradeableRead:
                    rwLock.ExitUpgradeableReadLock();
                    break;
                default:
                    rwLock.ExitWriteLock();
                    break;
            }
        }

        /// <summary>
        /// The lock entered in one mode.
        /// </summary>
        public sealed class LantavoEnteredLock : IDisposable
        {
            private readonly ReaderWriterLockSlim _lock;
            private bool _disposed;

            internal LantavoEnteredLock(ReaderWriterLockSlim rwLock, LantavoReaderWriterLockSlimMode mode)
            {
                this._lock = rwLock;
                this.Mode = mode;
            }

            public LantavoReaderWriterLockSlimMode Mode { get; private set; }

            /// <summary>
            /// Changes from upgradeable read to read without letting a writer in between.
            /// </summary>
            public void Downgrade(LantavoReaderWriterLockSlimMode mode)
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (this.Mode != LantavoReaderWriterLockSlimMode.UpgradeableRead || mode != LantavoReaderWriterLockSlimMode.Read)
                {
                    throw new InvalidOperationException(string.Format("Cannot downgrade from {0} to {1}.", this.Mode, mode));
                }

                Enter(this._lock, mode);
                Exit(this._lock, this.Mode);
                this.Mode = mode;
            }

            public void Dispose()
            {
                if (!this._disposed)
                {
                    this._disposed = true;
                    Exit(this._lock, this.Mode);
                }
            }
        }
    }
}
