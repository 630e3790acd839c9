namespace De.DorraRo.Model
{
    /// <summary>
    /// Status sets shared by the server's job handling.
    /// </summary>
    public static class LantavoUtilities
    {
        /// <summary>
        /// The statuses a job object may keep over a restart of the server: completed, waiting for print-out, queued,
        /// held or paused, not to print, and waiting for (or left by) a scan. Every other status is an intermediate one.
        /// </summary>
        public const LantavoProcessingStatuses EVADABLE_AWAIT_SCAN_SCANNER =
            LantavoProcessingStatuses.CompletedPrintOut | LantavoProcessingStatuses.AwaitingPrintOut |
            LantavoProcessingStatuses.Waiting | LantavoProcessingStatuses.Holding | LantavoProcessingStatuses.Paused |
            LantavoProcessingStatuses.DoNotPrint | LantavoProcessingStatuses.Filtered | LantavoProcessingStatuses.NotScanned |
            LantavoProcessingStatuses.Scanned | LantavoProcessingStatuses.History | LantavoProcessingStatuses.WasReopened;
    }
}
