namespace De.DorraRo
{
    using System;

    /// <summary>
    /// Method/class attribute that automatically writes traces for entering and 
    /// leaving a specific Method or Class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method)]
    [Serializable]
    public sealed class LantavoTraceEntryExitAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTraceEntryExitAttribute"/> class.
        /// </summary>
        public LantavoTraceEntryExitAttribute()
            : this(LantavoTraceLevels.Debug)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTraceEntryExitAttribute"/> class.
        /// </summary>
        /// <param name="level">LantavoTraceLevel to be used when these trace messages are emitted</param>
        private LantavoTraceEntryExitAttribute(LantavoTraceLevels level)
        {
            // Only the Debug level is reachable, because this constructor is private and the
            // public constructor always passes Debug.
            this.Level = level;
        }

        /// <summary>
        /// Gets the <see cref="LantavoTraceLevels"/> value that's being used for the Entry/Exit traces.
        /// In the default constructor this value is set to LantavoTraceLevels.Debug.
        /// </summary>
        public LantavoTraceLevels Level { get; }
    }
}
