namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    /// <summary>
    /// The core of the tracer: its setting, its output devices and the process dependent helpers.
    /// </summary>
    public interface ILantavoTracerCore
    {
        /// <summary>
        /// The setting of the tracer (levels, flush mode, ...).
        /// </summary>
        LantavoTracerSetting TracerSetting { get; }

        /// <summary>
        /// The configured output devices.
        /// </summary>
        IReadOnlyList<ILantavoTracerOutputDevice> OutputDevices { get; }

        /// <summary>
        /// Shuts the application down.
        /// </summary>
        void ShutdownApplication();

        /// <summary>
        /// Returns "Class.Method(F)" of the caller skipFrames frames up the stack.
        /// </summary>
        string DetermineSourceFromStackFrame(int skipFrames);

        /// <summary>
        /// Returns "Class.Method(F)" of the given method.
        /// </summary>
        string DetermineSourceFromMethodBase(MethodBase methodBase, bool withFullName);

        /// <summary>
        /// Returns the managed thread id and name of the current thread.
        /// </summary>
        Tuple<int, string> DetermineCurrentThreadInfo();

        /// <summary>
        /// Returns the current stack trace.
        /// </summary>
        string GetStackTrace();
    }
}
