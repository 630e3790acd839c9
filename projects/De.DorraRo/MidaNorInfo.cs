namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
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
        private LantavoEmailAddressMode _emailRecipientMode;
        private string _recipientEmailAddress;
        private int _namingSchemaCounter = 1;

        /// <summary> The run of counter characters in a naming schema (e.g. "scan###"). </summary>
        private static readonly Regex CounterPattern = new Regex("#+");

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
        /// A new mailbox of the given type.
        /// </summary>
        public MidaNorInfo(MidaNorType mailboxType)
            : this(mailboxType.MailboxTypeId, mailboxType.DisplayName, false, mailboxType.Group, string.Empty)
        {
        }

        public MidaNorInfo(int mailboxTypeId, string displayName, bool isLocal, MidaNorGroup group, string description)
        {
            this.MailboxTypeId = mailboxTypeId;
            this.DisplayName = displayName;
            this.IsLocal = isLocal;
            this.Group = group;
            this.Description = description;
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
        /// Where the recipient of a mailbox of the e-mail group comes from.
        /// </summary>
        [DataMember]
        public LantavoEmailAddressMode EmailRecipientMode
        {
            get { return this._emailRecipientMode; }
            set { this.SetField(ref this._emailRecipientMode, value); }
        }

        /// <summary>
        /// The recipient of a mailbox of the e-mail group in <see cref="LantavoEmailAddressMode.Specific"/> mode.
        /// </summary>
        [DataMember]
        public string RecipientEmailAddress
        {
            get { return this._recipientEmailAddress; }
            set { this.SetField(ref this._recipientEmailAddress, value); }
        }

        /// <summary>
        /// The counter a naming schema is expanded with first.
        /// </summary>
        [DataMember]
        public int NamingSchemaCounter
        {
            get { return this._namingSchemaCounter; }
            set { this.SetField(ref this._namingSchemaCounter, value); }
        }

        /// <summary>
        /// The proxy the module of a cloud mailbox reaches its service through; set by the server when it activates
        /// the mailbox.
        /// </summary>
        public string CloudServicesProxyAddress { get; set; }

        /// <summary>
        /// The address of the server a cloud service sends its authorization code to.
        /// </summary>
        public string LocalCallbackAddress { get; set; }

        /// <summary>
        /// The address (with a request id placeholder) shown when a sign-in completed.
        /// </summary>
        public string DirectAuthorizationCompletedCallbackUrl { get; set; }

        /// <summary>
        /// The key mailboxes are sorted by: group, then display name.
        /// </summary>
        public static string CreateSortKey(MidaNorInfo mailbox)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:D2}{1}", (int)mailbox.Group, mailbox.DisplayName);
        }

        /// <summary>
        /// Whether another mailbox of <paramref name="collection"/> has the display name of this one.
        /// </summary>
        public bool CollectionContainsEqualElement(IEnumerable<MidaNorInfo> collection)
        {
            return collection.Any(x => x.Id != this.Id &&
                string.Equals(x.DisplayName, this.DisplayName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The naming schema, with a counter ("###") added if it has none.
        /// </summary>
        public static string CheckOrCreateValidNamingSchema(string namingSchema)
        {
            namingSchema = namingSchema ?? string.Empty;
            return CounterPattern.IsMatch(namingSchema) ? namingSchema : namingSchema + "###";
        }

        /// <summary>
        /// The file name of <paramref name="namingSchema"/> with its counter characters replaced by
        /// <paramref name="counter"/>, padded to their number (e.g. "scan###", 7: "scan007"); and the schema with
        /// one more counter character if the counter no longer fits, else an empty string.
        /// </summary>
        public static Tuple<string, string> ExpandNamingSchema(string namingSchema, int counter)
        {
            var validSchema = CheckOrCreateValidNamingSchema(namingSchema);
            var match = CounterPattern.Match(validSchema);
            var counterText = counter.ToString(new string('0', match.Length), CultureInfo.InvariantCulture);
            var updatedSchema = counterText.Length > match.Length
                ? validSchema.Remove(match.Index, match.Length).Insert(match.Index, new string('#', counterText.Length))
                : string.Empty;
            return Tuple.Create(validSchema.Remove(match.Index, match.Length).Insert(match.Index, counterText), updatedSchema);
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
                this.EmailRecipientMode = mailbox.EmailRecipientMode;
                this.RecipientEmailAddress = mailbox.RecipientEmailAddress;
                this.NamingSchemaCounter = mailbox.NamingSchemaCounter;
            }
        }
    }
}
