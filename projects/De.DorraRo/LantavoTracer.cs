namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// The static tracer of the LANTAVO programs. It writes each trace to the output devices of
    /// the core given to <see cref="Init"/>, if the setting's trace levels contain its level.
    /// </summary>
    public static class LantavoTracer
    {
        #region Fields (static)

        private static readonly object _syncRoot = new object();
        private static ILantavoTracerCore _core;
        private static long _callCount;

        #endregion

        #region Properties (static)

        /// <summary>
        /// True between <see cref="Init"/> and <see cref="Quit"/>.
        /// </summary>
        public static bool IsInitialized
        {
            get { return _core != null; }
        }

        /// <summary>
        /// True writes debug traces whatever the setting's trace levels say.
        /// </summary>
        public static bool VerboseMode { get; set; }

        /// <summary>
        /// The file names configured for the file output device ("TraceDevice_File", parameter FILENAME),
        /// or null when tracing is not initialized.
        /// </summary>
        public static IEnumerable<string> TraceFilePaths
        {
            get
            {
                if (!IsInitialized)
                {
                    return null;
                }

                var parameters = ConfigurationManager.AppSettings["TraceDevice_File"] ?? string.Empty;
                return parameters.Split(';')
                    .Select(part => part.Split('='))
                    .Where(nameAndValue => nameAndValue.Length == 2 && nameAndValue[0].Trim().ToUpperInvariant() == "FILENAME")
                    .Select(nameAndValue => nameAndValue[1].Trim())
                    .ToList();
            }
        }

        #endregion

        #region Methods (static): initialization

        /// <summary>
        /// Starts tracing with the given core: its output devices are opened.
        /// </summary>
        public static void Init(ILantavoTracerCore core)
        {
            if (core == null)
            {
                throw new ArgumentNullException(nameof(core));
            }

            lock (_syncRoot)
            {
                _core = core;
                foreach (var device in core.OutputDevices)
                {
                    ExecuteDeviceAction(device.Name, device.Open, "Opening the trace device", nameof(Init));
                }
            }
        }

        /// <summary>
        /// Ends tracing: the output devices are flushed and closed.
        /// </summary>
        public static void Quit()
        {
            lock (_syncRoot)
            {
                if (_core == null)
                {
                    return;
                }

                foreach (var device in _core.OutputDevices)
                {
                    var outputDevice = device;
                    if (outputDevice.IsWritable())
                    {
                        ExecuteDeviceAction(outputDevice.Name, outputDevice.Flush, "Flushing the trace device", nameof(Quit));
                    }

                    ExecuteDeviceAction(outputDevice.Name, outputDevice.Close, "Closing the trace device", nameof(Quit));
                }

                _core = null;
            }
        }

        #endregion

        #region Methods (static): tracing

        /// <summary>
        /// Traces the lines with the given level.
        /// </summary>
        public static void Trace(LantavoTraceLevels level, params string[] lines)
        {
            Write(level, lines);
        }

        /// <summary>
        /// Traces the lines with the given level; skipFrames is the number of frames above the caller
        /// whose method is named as the source.
        /// </summary>
        public static void Trace(int skipFrames, LantavoTraceLevels level, params string[] lines)
        {
            Write(level, lines, skipFrames + 1);
        }

        public static void TraceError(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Error, FormatLine(format, args));
        }

        public static void TraceError(IEnumerable<string> lines)
        {
            Write(LantavoTraceLevels.Error, lines);
        }

        public static void TraceError(Exception exception)
        {
            Write(LantavoTraceLevels.Error, ExceptionLines(exception));
        }

        public static void TraceWarning(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Warning, FormatLine(format, args));
        }

        public static void TraceWarning(IEnumerable<string> lines)
        {
            Write(LantavoTraceLevels.Warning, lines);
        }

        public static void TraceInfo(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Info, FormatLine(format, args));
        }

        public static void TraceInfo(IEnumerable<string> lines)
        {
            Write(LantavoTraceLevels.Info, lines);
        }

        public static void TraceDebug(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Debug, FormatLine(format, args));
        }

        public static void TraceDebug(IEnumerable<string> lines)
        {
            Write(LantavoTraceLevels.Debug, lines);
        }

        /// <summary>
        /// Traces an error that the program's logic rules out.
        /// </summary>
        public static void TraceThisCannotHappen(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Error, "THIS CANNOT HAPPEN: " + FormatLine(format, args));
        }

        /// <summary>
        /// Traces an exception (type, message, stack trace and inner exceptions) as error.
        /// </summary>
        public static void TraceException(Exception exception)
        {
            Write(LantavoTraceLevels.Error, ExceptionLines(exception));
        }

        public static void TraceException(LantavoTraceLevels level, Exception exception)
        {
            Write(level, ExceptionLines(exception));
        }

        public static void TraceException(LantavoTraceLevels level, Exception exception, IEnumerable<string> lines)
        {
            Write(level, (lines ?? Enumerable.Empty<string>()).Concat(ExceptionLines(exception)));
        }

        public static void TraceException(Exception exception, string format, params object[] args)
        {
            Write(LantavoTraceLevels.Error, new[] { FormatLine(format, args) }.Concat(ExceptionLines(exception)));
        }

        public static void TraceException(Exception exception, IEnumerable<string> lines)
        {
            TraceException(LantavoTraceLevels.Error, exception, lines);
        }

        /// <summary>
        /// Traces an exceptional case that has no exception object.
        /// </summary>
        public static void TraceException(string format, params object[] args)
        {
            Write(LantavoTraceLevels.Error, FormatLine(format, args));
        }

        /// <summary>
        /// Traces only the message and type of an exception (no stack trace) as error.
        /// </summary>
        public static void TraceExceptionMessageAndType(Exception exception)
        {
            Write(LantavoTraceLevels.Error, LantavoNewToolsPortable.MessageAndType(exception));
        }

        public static void TraceExceptionMessageAndType(Exception exception, string format, params object[] args)
        {
            Write(LantavoTraceLevels.Error, FormatLine(format, args) + " " + LantavoNewToolsPortable.MessageAndType(exception));
        }

        #endregion

        #region Methods (static): helpers

        /// <summary>
        /// Formats with the invariant culture; a format that does not fit its arguments is returned
        /// with the arguments appended instead of throwing.
        /// </summary>
        public static string Format(string format, params object[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }

            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args ?? new object[0]);
            }
            catch (FormatException)
            {
                return format + " [" + string.Join(", ", (args ?? new object[0]).Select(a => a ?? "null")) + "]";
            }
        }

        /// <summary>
        /// Formats a time stamp as the tracer writes it.
        /// </summary>
        public static string Format(DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inserts the appendage before the extension of the file name:
        /// "C:\Trace.log" with "Server" gives "C:\Trace_Server.log". Environment variables in the name are expanded.
        /// </summary>
        public static string GetAdjustedFileName(string fileName, string appendage)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                return fileName;
            }

            fileName = Environment.ExpandEnvironmentVariables(fileName);
            if (string.IsNullOrEmpty(appendage))
            {
                return fileName;
            }

            var directory = Path.GetDirectoryName(fileName) ?? string.Empty;
            var name = Path.GetFileNameWithoutExtension(fileName) + "_" + appendage + Path.GetExtension(fileName);
            return Path.Combine(directory, name);
        }

        /// <summary>
        /// Executes an action of an output device; a failure is written to the debug output only
        /// (the devices cannot trace their own failures). Returns true on success.
        /// </summary>
        public static bool ExecuteDeviceAction(string deviceName, Action action, string description, string caller)
        {
            try
            {
                action();
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine(Format("Trace device {0}, {1}: {2} failed: {3}", deviceName, caller, description, LantavoNewToolsPortable.MessageAndType(ex)));
                return false;
            }
        }

        /// <summary>
        /// Returns the lines of the current stack trace without the frame of this method.
        /// </summary>
        public static string[] GetStackTraceLines()
        {
            return new StackTrace(1, true).ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Deletes a log file (or, if fileNameIsDirectory is true, the directory of that name with its files).
        /// </summary>
        public static void DeleteLogFile(string fileName, bool fileNameIsDirectory)
        {
            try
            {
                if (fileNameIsDirectory)
                {
                    if (Directory.Exists(fileName))
                    {
                        Directory.Delete(fileName, true);
                    }
                }
                else if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch (Exception ex)
            {
                TraceExceptionMessageAndType(ex, "Deleting the log file '{0}' failed.", fileName);
            }
        }

        /// <summary>
        /// Appends the lines to a log file.
        /// </summary>
        public static void AppendLogFile(string fileName, params string[] lines)
        {
            lock (_syncRoot)
            {
                try
                {
                    File.AppendAllLines(fileName, lines);
                }
                catch (Exception ex)
                {
                    TraceExceptionMessageAndType(ex, "Appending to the log file '{0}' failed.", fileName);
                }
            }
        }

        private static string FormatLine(string format, object[] args)
        {
            return (args == null || args.Length == 0) ? format : Format(format, args);
        }

        private static IEnumerable<string> ExceptionLines(Exception exception)
        {
            return exception == null
                ? new[] { "<exception is null>" }
                : exception.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private static void Write(LantavoTraceLevels level, string line, int skipFrames = 1)
        {
            Write(level, new[] { line }, skipFrames + 1);
        }

        private static void Write(LantavoTraceLevels level, IEnumerable<string> lines, int skipFrames = 1)
        {
            var core = _core;
            if (core == null || !core.TracerSetting.Tracing)
            {
                return;
            }

            var enabled = (core.TracerSetting.TraceLevels & level) != 0 || (VerboseMode && level == LantavoTraceLevels.Debug);
            if (!enabled)
            {
                return;
            }

            var source = core.DetermineSourceFromStackFrame(skipFrames + 1);
            var thread = core.DetermineCurrentThreadInfo();
            var prefix = Format("{0} {1,-7} [{2}] {3}: ", Format(DateTime.Now), level, thread == null ? 0 : thread.Item1, source);
            if (core.TracerSetting.CountCalls)
            {
                prefix = Format("#{0} ", Interlocked.Increment(ref _callCount)) + prefix;
            }

            lock (_syncRoot)
            {
                foreach (var line in lines ?? Enumerable.Empty<string>())
                {
                    var trace = prefix + line;
                    if (core.TracerSetting.DebugOutput)
                    {
                        System.Diagnostics.Debug.WriteLine(trace);
                    }

                    foreach (var device in core.OutputDevices)
                    {
                        if (device.IsWritable())
                        {
                            ExecuteDeviceAction(device.Name, () => device.WriteTrace(trace), "Writing a trace", nameof(Write));
                        }
                    }
                }

                foreach (var device in core.OutputDevices)
                {
                    if (device.IsWritable())
                    {
                        ExecuteDeviceAction(device.Name, device.Update, "Updating the trace device", nameof(Write));
                        if (core.TracerSetting.DirectFlush)
                        {
                            ExecuteDeviceAction(device.Name, device.Flush, "Flushing the trace device", nameof(Write));
                        }
                    }
                }
            }
        }

        #endregion
    }
}
