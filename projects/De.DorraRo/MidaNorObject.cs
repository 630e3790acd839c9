namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// A file or folder in a mailbox.
    /// </summary>
    [DataContract]
    public class MidaNorObject : ILantavoFileInfoBasic
    {
        public MidaNorObject(int mailboxId, string fullPath, long size, string displayName, bool isFile, bool isRoot, DateTime? timeStamp, string displayFullPath)
        {
            this.MailboxId = mailboxId;
            this.FullPath = fullPath;
            this.Size = size;
            this.DisplayName = displayName;
            this.IsFile = isFile;
            this.IsRoot = isRoot;
            this.Timestamp = timeStamp;
            this.DisplayFullPath = displayFullPath;
        }

        [DataMember]
        public int MailboxId { get; private set; }

        [DataMember]
        public string FullPath { get; private set; }

        [DataMember]
        public string DisplayFullPath { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }

        [DataMember]
        public long Size { get; private set; }

        [DataMember]
        public string Fingerprint { get; set; }

        [DataMember]
        public DateTime? Timestamp { get; private set; }

        [DataMember]
        public bool IsFile { get; private set; }

        [DataMember]
        public bool IsRoot { get; private set; }
    }
}
