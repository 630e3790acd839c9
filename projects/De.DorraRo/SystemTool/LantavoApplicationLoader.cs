namespace De.DorraRo.SystemTool
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Starts programs for the update handling of a client.
    /// </summary>
    public static class LantavoApplicationLoader
    {
        /// <summary>
        /// The ids of a started process.
        /// </summary>
        public struct PROCESS_INFORMATION
        {
            /// <summary>The id of the process.</summary>
            public uint dwProcessId;

            /// <summary>The id of its main thread; 0 when not known.</summary>
            public uint dwThreadId;
        }

        /// <summary>
        /// Starts the command line (the program path, then its arguments) as a process of the current user, with the
        /// rights the current process has; no elevation is asked for or taken.
        /// </summary>
        /// <param name="commandLine">The program path and its arguments.</param>
        /// <param name="processInformation">The ids of the started process.</param>
        /// <returns>Whether the process was started.</returns>
        public static bool StartProcessAndBypassUAC(string commandLine, out PROCESS_INFORMATION processInformation)
        {
            processInformation = new PROCESS_INFORMATION();
            if (string.IsNullOrWhiteSpace(commandLine))
            {
                return false;
            }

            var programPath = commandLine.Trim();
            var arguments = string.Empty;
            var split = programPath.IndexOf(' ');
            while (split > 0 && !System.IO.File.Exists(programPath.Substring(0, split)))
            {
                split = programPath.IndexOf(' ', split + 1);
            }
            if (split > 0)
            {
                arguments = programPath.Substring(split + 1);
                programPath = programPath.Substring(0, split);
            }

            try
            {
                var process = Process.Start(new ProcessStartInfo(programPath, arguments) { UseShellExecute = false });
                if (process == null)
                {
                    return false;
                }

                processInformation.dwProcessId = (uint)process.Id;
                return true;
            }
            catch (Exception ex)
            {
                LantavoTracer.TraceException(ex, "Starting '{0}' failed.", commandLine);
                return false;
            }
        }
    }
}
