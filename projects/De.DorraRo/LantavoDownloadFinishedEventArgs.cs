namespace De.DorraRo
{
    using System;

    /// <summary>
    /// Tells that the download of a mailbox request has ended, and whether it succeeded.
    /// </summary>
    public class LantavoDownloadFinishedEventArgs : EventArgs
    {
        public LantavoDownloadFinishedEventArgs(MidaNorRequest request, bool successful)
        {
            this.Request = request;
            this.Successful = successful;
        }

        public MidaNorRequest Request { get; private set; }

        public bool Successful { get; private set; }
    }
}
