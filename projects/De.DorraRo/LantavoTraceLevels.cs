namespace De.DorraRo
{
    using System;

    /// <summary>
    /// Levels of trace messages; the tracer setting combines the levels that are written.
    /// </summary>
    [Flags]
    public enum LantavoTraceLevels
    {
        /// <summary>No trace message is written.</summary>
        None = 0,

        /// <summary>Errors and exceptions.</summary>
        Error = 1,

        /// <summary>Warnings.</summary>
        Warning = 2,

        /// <summary>Information.</summary>
        Info = 4,

        /// <summary>Debug details, e.g. entry and exit of methods.</summary>
        Debug = 8,

        /// <summary>Messages meant for the public trace (e.g. for the service staff).</summary>
        Public = 16,
    }
}
