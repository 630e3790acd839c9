namespace De.DorraRo
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A file or folder of a mailbox: where it is, its size and time, and how it is shown.
    /// </summary>
    [DataContract]
    public class MidaNorObject
    {
        public MidaNorObject(int mailboxId, string fullPath, long size, string displayName, bool isFile, bool isRoot, DateTime? timestamp, string name)
        {
            this.MailboxId = mailboxId;
            this.FullPath = fullPath;
            this.Size = size;
            this.DisplayName = displayName;
            this.IsFile = isFile;
            this.IsRoot = isRoot;
            this.Timestamp = timestamp;
            this.Name = name;
        }

        [DataMember]
        public int MailboxId { get; private set; }

        [DataMember]
        public string FullPath { get; private set; }

        [DataMember]
        public long Size { get; private set; }

        [DataMember]
        public string DisplayName { get; private set; }

        [DataMember]
        public bool IsFile { get; private set; }

        [DataMember]
        public bool IsRoot { get; private set; }

        [DataMember]
        public DateTime? Timestamp { get; private set; }

        [DataMember]
        public string Name { get; private set; }
    }
}
