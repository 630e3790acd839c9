namespace De.DorraRo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.Serialization;
    using De.DorraRo.Model;

    /// <summary>
    /// A mailbox: a place (cloud storage, share, e-mail, the local file system) that scans and log
    /// files are delivered to, kept as a list entry with the settings of its mailbox type.
    /// </summary>
    [DataContract]
    public class MidaNorInfo : LantavoListEntry
    {
        private MidaNorStatus _status;

        public MidaNorInfo()
        {
        }

        public MidaNorInfo(MidaNorType mailboxType)
        {
            if (mailboxType == null) throw new ArgumentNullException(nameof(mailboxType));
            this.MailboxTypeId = mailboxType.MailboxTypeId;
            this.Group = mailboxType.Group;
            this.Port = mailboxType.DefaultPort;
            this.CanBeWritten = true;
            this.CanBeCleaned = true;
        }

        public MidaNorInfo(MidaNorInfo other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.CopyContentFrom(other);
        }

        public MidaNorInfo(int id, string displayName, bool isActive, MidaNorGroup group, string defaultScanTargetFolder)
        {
            this.Id = id;
            this.DisplayName = displayName;
            this.IsActive = isActive;
            this.Group = group;
            this.DefaultScanTargetFolder = defaultScanTargetFolder;
            this.CanBeWritten = true;
            this.CanBeCleaned = true;
        }

        [DataMember]
        public int MailboxTypeId { get; set; }

        [DataMember]
        public MidaNorGroup Group { get; set; }

        [DataMember]
        public MidaNorStatus Status
        {
            get { return this._status; }
            set { this.SetField(ref this._status, value); }
        }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public int Port { get; set; }

        [DataMember]
        public string DefaultScanTargetFolder { get; set; }

        [DataMember]
        public bool CanBeWritten { get; set; }

        [DataMember]
        public bool CanBeCleaned { get; set; }

        [DataMember]
        public string LocalCallbackAddress { get; set; }

        [DataMember]
        public string CloudServicesProxyAddress { get; set; }

        [DataMember]
        public string DirectAuthorizationCompletedCallbackUrl { get; set; }

        [DataMember]
        public LantavoEmailAddressMode EmailRecipientMode { get; set; }

        [DataMember]
        public string RecipientEmailAddress { get; set; }

        /// <summary>
        /// The key mailbox lists are sorted by: the group, then the display name.
        /// </summary>
        public static string CreateSortKey(MidaNorInfo mailbox)
        {
            if (mailbox == null) throw new ArgumentNullException(nameof(mailbox));
            return string.Format(CultureInfo.InvariantCulture, "{0:D2}_{1}", (int)mailbox.Group, mailbox.DisplayName);
        }

        /// <summary>
        /// True when another mailbox of <paramref name="mailboxes"/> has the same display name (case ignored).
        /// </summary>
        public bool CollectionContainsEqualElement(IEnumerable<MidaNorInfo> mailboxes)
        {
            return mailboxes != null && mailboxes.Any(x => !ReferenceEquals(x, this) && x.Id != this.Id
                && string.Equals(x.DisplayName, this.DisplayName, StringComparison.OrdinalIgnoreCase));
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
                this.UserName = mailbox.UserName;
                this.Password = mailbox.Password;
                this.Port = mailbox.Port;
                this.DefaultScanTargetFolder = mailbox.DefaultScanTargetFolder;
                this.CanBeWritten = mailbox.CanBeWritten;
                this.CanBeCleaned = mailbox.CanBeCleaned;
                this.LocalCallbackAddress = mailbox.LocalCallbackAddress;
                this.CloudServicesProxyAddress = mailbox.CloudServicesProxyAddress;
                this.DirectAuthorizationCompletedCallbackUrl = mailbox.DirectAuthorizationCompletedCallbackUrl;
                this.EmailRecipientMode = mailbox.EmailRecipientMode;
                this.RecipientEmailAddress = mailbox.RecipientEmailAddress;
            }
        }
    }
}
