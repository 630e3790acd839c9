namespace De.DorraRo.Model
{
    using System.Threading;

    /// <summary>
    /// Gives new entities of the job definition their IDs. Until the server has read the highest ID in use
    /// (<see cref="InitializeNonTemporary"/>), IDs are temporary: negative and counting down. Afterwards they count up
    /// from the highest ID in use.
    /// </summary>
    public static class LantavoIdGenerator
    {
        private static long _last64;
        private static int _last32;
        private static long _lastTemporary64;
        private static int _lastTemporary32;
        private static int _initialized;

        public static bool IsInitialized
        {
            get { return _initialized != 0; }
        }

        /// <summary>
        /// Sets the highest IDs in use. Only the first call counts; it returns false for every later call.
        /// </summary>
        public static bool InitializeNonTemporary(long lastUsed64, int lastUsed32)
        {
            if (Interlocked.CompareExchange(ref _initialized, 1, 0) != 0)
            {
                return false;
            }

            Interlocked.Exchange(ref _last64, lastUsed64);
            Interlocked.Exchange(ref _last32, lastUsed32);
            return true;
        }

        public static long NewId64()
        {
            return IsInitialized ? Interlocked.Increment(ref _last64) : Interlocked.Decrement(ref _lastTemporary64);
        }

        public static int NewId32()
        {
            return IsInitialized ? Interlocked.Increment(ref _last32) : Interlocked.Decrement(ref _lastTemporary32);
        }

        /// <summary>
        /// A temporary ID is negative; 0 is the ID of an entity that has none yet.
        /// </summary>
        public static bool IsTemporary(long id)
        {
            return id < 0;
        }

        /// <summary>
        /// A final ID for <paramref name="id"/>: a new one if it is temporary or none, else <paramref name="id"/> itself.
        /// </summary>
        public static long FixTemporary(long id)
        {
            return id <= 0 && IsInitialized ? NewId64() : id;
        }
    }
}
