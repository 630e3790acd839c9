namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// One lock per key (e.g. per preview file): AcquireLock waits until no other holder has the
    /// key's lock. The lock may be released on another thread than the one that acquired it.
    /// </summary>
    public sealed class LantavoConcurrentLockCatalog<TKey> : IDisposable
    {
        private readonly object _catalogLock = new object();
        private readonly Dictionary<TKey, LantavoLockEntry> _locks = new Dictionary<TKey, LantavoLockEntry>();
        private bool _disposed;

        /// <summary>
        /// Waits for the lock of the key and takes it.
        /// </summary>
        public void AcquireLock(TKey key)
        {
            LantavoLockEntry entry;
            lock (this._catalogLock)
            {
                if (this._disposed)
                {
                    throw new ObjectDisposedException(GetType().FullName);
                }

                if (!this._locks.TryGetValue(key, out entry))
                {
                    entry = new LantavoLockEntry();
                    this._locks.Add(key, entry);
                }

                entry.Users++;
            }

            entry.Semaphore.Wait();
        }

        /// <summary>
        /// Releases the lock of the key; the key is forgotten when nobody holds or waits for it.
        /// </summary>
        public void ReleaseLock(TKey key)
        {
            lock (this._catalogLock)
            {
                LantavoLockEntry entry;
                if (this._disposed || !this._locks.TryGetValue(key, out entry) || entry.Semaphore.CurrentCount != 0)
                {
                    LantavoTracer.TraceWarning("No lock is held for '{0}'.", key);
                    return;
                }

                entry.Semaphore.Release();
                if (--entry.Users == 0)
                {
                    this._locks.Remove(key);
                    entry.Semaphore.Dispose();
                }
            }
        }

        public void Dispose()
        {
            lock (this._catalogLock)
            {
                if (!this._disposed)
                {
                    this._disposed = true;
                    foreach (var entry in this._locks.Values)
                    {
                        entry.Semaphore.Dispose();
                    }

                    this._locks.Clear();
                }
            }
        }

        private sealed class LantavoLockEntry
        {
            public readonly SemaphoreSlim Semaphore = new SemaphoreSlim(1, 1);

            public int Users;
        }
    }
}
