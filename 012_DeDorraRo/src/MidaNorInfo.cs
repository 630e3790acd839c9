namespace De.DorraRo
{
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// A mailbox: where files of the server go to (a folder, a server or a cloud service) and how to reach it.
    /// </summary>
    [DataContract]
    public class MidaNorInfo : LantavoListEntry
    {
        private int _mailboxTypeId;
        private MidaNorGroup _group;
        private MidaNorStatus _status;
        private bool _isLocal;
        private string _userName;
        private string _password;
        private int _port;
        private bool _useSsl;
        private bool _useUserEmailAsRecipient;
        private bool _canBeWritten = true;
        private bool _canBeCleaned = true;
        private MidaNorObject _defaultScanTargetFolder;

        public MidaNorInfo()
        {
        }

        /// <summary>
        /// A copy of <paramref name="other"/>.
        /// </summary>
        public MidaNorInfo(MidaNorInfo other)
        {
            this.CopyContentFrom(other, false);
        }

        /// <summary>
        /// The kind of mailbox (local folder, network share, cloud service, ...); its module handles it.
        /// </summary>
        [DataMember]
        public int MailboxTypeId
        {
            get { return this._mailboxTypeId; }
            set { this.SetField(ref this._mailboxTypeId, value); }
        }

        [DataMember]
        public MidaNorGroup Group
        {
            get { return this._group; }
            set { this.SetField(ref this._group, value); }
        }

        [DataMember]
        public MidaNorStatus Status
        {
            get { return this._status; }
            set { this.SetField(ref this._status, value); }
        }

        /// <summary>
        /// Whether the mailbox is a folder of the computer the server runs on.
        /// </summary>
        [DataMember]
        public bool IsLocal
        {
            get { return this._isLocal; }
            set { this.SetField(ref this._isLocal, value); }
        }

        [DataMember]
        public string UserName
        {
            get { return this._userName; }
            set { this.SetField(ref this._userName, value); }
        }

        [DataMember]
        public string Password
        {
            get { return this._password; }
            set { this.SetField(ref this._password, value); }
        }

        [DataMember]
        public int Port
        {
            get { return this._port; }
            set { this.SetField(ref this._port, value); }
        }

        [DataMember]
        public bool UseSsl
        {
            get { return this._useSsl; }
            set { this.SetField(ref this._useSsl, value); }
        }

        [DataMember]
        public bool UseUserEmailAsRecipient
        {
            get { return this._useUserEmailAsRecipient; }
            set { this.SetField(ref this._useUserEmailAsRecipient, value); }
        }

        [DataMember]
        public bool CanBeWritten
        {
            get { return this._canBeWritten; }
            set { this.SetField(ref this._canBeWritten, value); }
        }

        [DataMember]
        public bool CanBeCleaned
        {
            get { return this._canBeCleaned; }
            set { this.SetField(ref this._canBeCleaned, value); }
        }

        /// <summary>
        /// The folder scans go to unless the scan names another.
        /// </summary>
        [DataMember]
        public MidaNorObject DefaultScanTargetFolder
        {
            get { return this._defaultScanTargetFolder; }
            set { this.SetField(ref this._defaultScanTargetFolder, value); }
        }

        /// <summary>
        /// Takes the content of <paramref name="other"/> over; with <paramref name="ignoreId"/> this mailbox keeps its id.
        /// </summary>
        public void CopyContentFrom(MidaNorInfo other, bool ignoreId)
        {
            int id = this.Id;
            this.CopyContentFrom(other);
            if (ignoreId)
            {
                this.Id = id;
            }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var mailbox = other as MidaNorInfo;
            if (mailbox != null)
            {
                this.MailboxTypeId = mailbox.MailboxTypeId;
                this.Group = mailbox.Group;
                this.Status = mailbox.Status;
                this.IsLocal = mailbox.IsLocal;
                this.UserName = mailbox.UserName;
                this.Password = mailbox.Password;
                this.Port = mailbox.Port;
                this.UseSsl = mailbox.UseSsl;
                this.UseUserEmailAsRecipient = mailbox.UseUserEmailAsRecipient;
                this.CanBeWritten = mailbox.CanBeWritten;
                this.CanBeCleaned = mailbox.CanBeCleaned;
                this.DefaultScanTargetFolder = mailbox.DefaultScanTargetFolder;
            }
        }
    }
}
