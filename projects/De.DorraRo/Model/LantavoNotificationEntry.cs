namespace De.DorraRo.Model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// A notification: the e-mail (subject, text with placeholders, recipients) sent on the printer and job
    /// events it names.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoJobNotificationEntry))]
    [KnownType(typeof(LantavoMachineNotificationEntry))]
    [KnownType(typeof(LantavoMeteredNotificationEntry))]
    public class LantavoNotificationEntry : LantavoListEntry
    {
        private LantavoNotificationTypes _notifications;
        private List<string> _recipients = new List<string>();
        private string _subject = string.Empty;
        private string _text = string.Empty;
        private bool _includeJobOwner;
        private bool _attachRawInfo;
        private long _maintenanceThreshold;
        private LantavoEmailSendingInterval _emailSendingInterval;

        /// <summary>
        /// The events the notification is sent on.
        /// </summary>
        [DataMember]
        public LantavoNotificationTypes Notifications
        {
            get { return this._notifications; }
            set { this.SetField(ref this._notifications, value); }
        }

        [DataMember]
        public List<string> Recipients
        {
            get { return this._recipients; }
            set { this.SetField(ref this._recipients, value); }
        }

        [DataMember]
        public string Subject
        {
            get { return this._subject; }
            set { this.SetField(ref this._subject, value); }
        }

        /// <summary>
        /// The text of the mail; placeholders in braces are expanded when it is sent.
        /// </summary>
        [DataMember]
        public string Text
        {
            get { return this._text; }
            set { this.SetField(ref this._text, value); }
        }

        /// <summary>
        /// Whether the owner of the job is a recipient too.
        /// </summary>
        [DataMember]
        public bool IncludeJobOwner
        {
            get { return this._includeJobOwner; }
            set { this.SetField(ref this._includeJobOwner, value); }
        }

        /// <summary>
        /// Whether a meter report carries the raw accounting data as attachment.
        /// </summary>
        [DataMember]
        public bool AttachRawInfo
        {
            get { return this._attachRawInfo; }
            set { this.SetField(ref this._attachRawInfo, value); }
        }

        /// <summary>
        /// By how much the printer's total counter advances between two maintenance notifications.
        /// </summary>
        [DataMember]
        public long MaintenanceThreshold
        {
            get { return this._maintenanceThreshold; }
            set { this.SetField(ref this._maintenanceThreshold, value); }
        }

        [DataMember]
        public LantavoEmailSendingInterval EmailSendingInterval
        {
            get { return this._emailSendingInterval; }
            set { this.SetField(ref this._emailSendingInterval, value); }
        }

        /// <summary>
        /// When the metered notification is due again after it was sent at <paramref name="lastSendingTime"/>.
        /// </summary>
        public DateTime NextMeteredEmailSendingTime(DateTime lastSendingTime)
        {
            switch (this.EmailSendingInterval)
            {
                case LantavoEmailSendingInterval.Daily:
                    return lastSendingTime.AddDays(1);
                case LantavoEmailSendingInterval.Weekly:
                    return lastSendingTime.AddDays(7);
                default:
                    return lastSendingTime.AddMonths(1);
            }
        }

        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var entry = other as LantavoNotificationEntry;
            if (entry != null)
            {
                this.Notifications = entry.Notifications;
                this.Recipients = (entry.Recipients ?? new List<string>()).ToList();
                this.Subject = entry.Subject;
                this.Text = entry.Text;
                this.IncludeJobOwner = entry.IncludeJobOwner;
                this.AttachRawInfo = entry.AttachRawInfo;
                this.MaintenanceThreshold = entry.MaintenanceThreshold;
                this.EmailSendingInterval = entry.EmailSendingInterval;
            }
        }
    }
}
