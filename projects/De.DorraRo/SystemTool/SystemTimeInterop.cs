namespace De.DorraRo.SystemTool
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Sets the computer's clock.
    /// </summary>
    public static class SystemTimeInterop
    {
        /// <summary>
        /// Sets the local time of the computer.
        /// </summary>
        public static void SetTime(DateTime time)
        {
            if (!LantavoNewTools.IsWindows())
            {
                throw new PlatformNotSupportedException("The clock of the computer cannot be set here.");
            }

            var systemTime = new SystemTime
            {
                Year = (ushort)time.Year,
                Month = (ushort)time.Month,
                DayOfWeek = (ushort)time.DayOfWeek,
                Day = (ushort)time.Day,
                Hour = (ushort)time.Hour,
                Minute = (ushort)time.Minute,
                Second = (ushort)time.Second,
                Milliseconds = (ushort)time.Millisecond,
            };
            if (!SetLocalTime(ref systemTime))
            {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat("Setting the time failed with error {0}.", Marshal.GetLastWin32Error()));
            }
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetLocalTime(ref SystemTime time);

        [StructLayout(LayoutKind.Sequential)]
        private struct SystemTime
        {
            public ushort Year;
            public ushort Month;
            public ushort DayOfWeek;
            public ushort Day;
            public ushort Hour;
            public ushort Minute;
            public ushort Second;
            public ushort Milliseconds;
        }
    }
}
