using System;
using System.IO;
using System.Runtime.Serialization;

namespace De.DorraRo.FileSystem
{
    /// <summary>
    /// The basic information of a file as it is sent between client and server.
    /// </summary>
    [DataContract]
    public class LantavoFileInfoBasic : ILantavoFileInfoBasic
    {
        /// <summary>
        /// A local file: a file of the server's local file system, mailbox 5 (as <see cref="LantavoFileInfo"/>).
        /// </summary>
        public LantavoFileInfoBasic(string fullPath)
            : this(5, fullPath)
        { }

        /// <summary>
        /// A file of a mailbox.
        /// </summary>
        public LantavoFileInfoBasic(int mailboxId, string fullPath)
        {
            this.MailboxId = mailboxId;
            this.FullPath = fullPath;
            this.DisplayFullPath = fullPath;
        }

        /// <summary>
        /// A file that is transferred (it need not exist on this side).
        /// </summary>
        public LantavoFileInfoBasic(LantavoFileTransferType transferType, string fullPath, long size, string displayName)
            : this(0, fullPath)
        {
            this.TransferType = transferType;
            this.Size = size;
            this._displayName = displayName;
        }

        [DataMember]
        private string _displayName;

        [DataMember]
        public LantavoFileTransferType TransferType { get; private set; }

        [DataMember]
        public int MailboxId { get; private set; }

        [DataMember]
        public string FullPath { get; private set; }

        [DataMember]
        public string DisplayFullPath { get; private set; }

        /// <summary>
        /// The given display name, else the file name of the path.
        /// </summary>
        public string DisplayName
        {
            get { return this._displayName ?? Path.GetFileName(this.DisplayFullPath); }
        }

        [DataMember]
        public long Size { get; private set; }

        [DataMember]
        public string Fingerprint { get; set; }

        [DataMember]
        public DateTime? Timestamp { get; private set; }

        /// <summary>
        /// Copies the basic information of any file info (e.g. a <see cref="LantavoFileInfo"/>).
        /// </summary>
        public static LantavoFileInfoBasic CreateFrom(ILantavoFileInfoBasic fileInfo)
        {
            if (fileInfo == null)
            {
                return null;
            }

            return new LantavoFileInfoBasic(fileInfo.MailboxId, fileInfo.FullPath)
            {
                DisplayFullPath = fileInfo.DisplayFullPath,
                _displayName = fileInfo.DisplayName,
                Size = fileInfo.Size,
                Fingerprint = fileInfo.Fingerprint,
                Timestamp = fileInfo.Timestamp,
            };
        }
    }
}
