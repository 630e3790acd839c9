namespace De.DorraRo
{
    /// <summary>
    /// The setting of the tracer, read from the application settings by the tracer core.
    /// </summary>
    public class LantavoTracerSetting
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoTracerSetting"/> class with the defaults.
        /// </summary>
        public LantavoTracerSetting()
        {
            this.TraceLevels = LantavoTraceLevels.Error | LantavoTraceLevels.Warning | LantavoTraceLevels.Info | LantavoTraceLevels.Public;
            this.Tracing = true;
            this.DirectFlush = true;
        }

        /// <summary>
        /// The levels that are written.
        /// </summary>
        public LantavoTraceLevels TraceLevels { get; set; }

        /// <summary>
        /// False switches tracing off.
        /// </summary>
        public bool Tracing { get; set; }

        /// <summary>
        /// True writes every trace also to the debug output.
        /// </summary>
        public bool DebugOutput { get; set; }

        /// <summary>
        /// True flushes the output devices after each trace.
        /// </summary>
        public bool DirectFlush { get; set; }

        /// <summary>
        /// True counts the traces per level.
        /// </summary>
        public bool CountCalls { get; set; }
    }
}
