using System;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The basic information of a file that is sent between client and server: where it is
    /// (mailbox and path), its size and its fingerprint.
    /// </summary>
    public interface ILantavoFileInfoBasic
    {
        /// <summary>
        /// The mailbox the path belongs to (0: a local path).
        /// </summary>
        int MailboxId { get; }

        string FullPath { get; }

        string DisplayFullPath { get; }

        string DisplayName { get; }

        long Size { get; }

        string Fingerprint { get; set; }

        DateTime? Timestamp { get; }
    }
}
