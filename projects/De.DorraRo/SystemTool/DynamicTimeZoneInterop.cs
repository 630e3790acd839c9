namespace De.DorraRo.SystemTool
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Sets the computer's time zone.
    /// </summary>
    public static class DynamicTimeZoneInterop
    {
        /// <summary>
        /// Sets the time zone of the computer (through the system's tzutil).
        /// </summary>
        public static void SetDynamicTimeZone(TimeZoneInfo timeZone)
        {
            if (timeZone == null)
            {
                throw new ArgumentNullException(nameof(timeZone));
            }

            if (!LantavoNewTools.IsWindows())
            {
                throw new PlatformNotSupportedException("The time zone of the computer cannot be set here.");
            }

            using (var process = Process.Start(new ProcessStartInfo("tzutil", "/s \"" + timeZone.Id + "\"") { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("Setting the time zone {0} failed with exit code {1}.", timeZone.Id, process.ExitCode));
                }
            }

            TimeZoneInfo.ClearCachedData();
        }
    }
}
