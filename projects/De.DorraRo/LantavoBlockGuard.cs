namespace De.DorraRo
{
    using System;
    using System.Threading;

    /// <summary>
    /// Guards a block against being entered again while it runs (e.g. a property setter that
    /// would set itself again through a change handler, or a timer run that overlaps the last).
    /// </summary>
    public sealed class LantavoBlockGuard
    {
        private int _entered;

        /// <summary>
        /// True while a block is entered.
        /// </summary>
        public bool IsBlocked
        {
            get { return Volatile.Read(ref this._entered) != 0; }
        }

        /// <summary>
        /// Enters the block; <see cref="LantavoBlock.Successful"/> is false when it was entered
        /// already. Disposing the result leaves a successfully entered block.
        /// </summary>
        public LantavoBlock EnterBlock()
        {
            return new LantavoBlock(this, Interlocked.CompareExchange(ref this._entered, 1, 0) == 0);
        }

        /// <summary>
        /// One entry of the block.
        /// </summary>
        public sealed class LantavoBlock : IDisposable
        {
            private LantavoBlockGuard _guard;

            internal LantavoBlock(LantavoBlockGuard guard, bool successful)
            {
                this._guard = successful ? guard : null;
                this.Successful = successful;
            }

            /// <summary>
            /// True when this entry holds the block.
            /// </summary>
            public bool Successful { get; }

            public void Dispose()
            {
                var guard = Interlocked.Exchange(ref this._guard, null);
                if (guard != null)
                {
                    Volatile.Write(ref guard._entered, 0);
                }
            }
        }
    }
}
