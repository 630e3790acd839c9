using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A notification e-mail: the events it is sent for, its recipients, subject and text (both
    /// may hold placeholders) and, for metered reports, their schedule and counter threshold.
    /// </summary>
    [DataContract]
    [KnownType(typeof(LantavoJobNotificationEntry))]
    [KnownType(typeof(LantavoMachineNotificationEntry))]
    [KnownType(typeof(LantavoMeteredNotificationEntry))]
    public class LantavoNotificationEntry : LantavoListEntry
    {
        private LantavoNotificationTypes _notifications;
        private List<string> _recipients = new List<string>();
        private string _subject;
        private string _text;
        private bool _includeJobOwner;
        private bool _attachRawInfo;
        private LantavoEmailSendingInterval _emailSendingInterval = LantavoEmailSendingInterval.Monthly;
        private long _maintenanceThreshold;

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

        [DataMember]
        public string Text
        {
            get { return this._text; }
            set { this.SetField(ref this._text, value); }
        }

        /// <summary>
        /// Whether the owner of the job is a recipient of job notifications, too.
        /// </summary>
        [DataMember]
        public bool IncludeJobOwner
        {
            get { return this._includeJobOwner; }
            set { this.SetField(ref this._includeJobOwner, value); }
        }

        /// <summary>
        /// Whether a metered report carries the raw accounting data as attachment.
        /// </summary>
        [DataMember]
        public bool AttachRawInfo
        {
            get { return this._attachRawInfo; }
            set { this.SetField(ref this._attachRawInfo, value); }
        }

        [DataMember]
        public LantavoEmailSendingInterval EmailSendingInterval
        {
            get { return this._emailSendingInterval; }
            set { this.SetField(ref this._emailSendingInterval, value); }
        }

        /// <summary>
        /// The number of printed pages after which the maintenance report is sent again.
        /// </summary>
        [DataMember]
        public long MaintenanceThreshold
        {
            get { return this._maintenanceThreshold; }
            set { this.SetField(ref this._maintenanceThreshold, value); }
        }

        /// <summary>
        /// When the metered report is due again after it was last sent.
        /// </summary>
        public DateTime NextMeteredEmailSendingTime(DateTime lastSendingTime)
        {
            switch (this.EmailSendingInterval)
            {
                case LantavoEmailSendingInterval.Daily:
                    return lastSendingTime.AddDays(1);
                case LantavoEmailSendingInterval.Weekly:
                    return lastSendingTime.AddDays(7);
                case LantavoEmailSendingInterval.Quarterly:
                    return lastSendingTime.AddMonths(3);
                case LantavoEmailSendingInterval.Yearly:
                    return lastSendingTime.AddYears(1);
                default:
                    return lastSendingTime.AddMonths(1);
            }
        }

        /// <summary>
        /// Copies the entry; the recipients of another notification are copied, not shared.
        /// </summary>
        public override void CopyContentFrom(ILantavoListEntry other)
        {
            base.CopyContentFrom(other);
            var notification = other as LantavoNotificationEntry;
            if (notification != null)
            {
                this.Notifications = notification.Notifications;
                this.Recipients = notification.Recipients?.ToList();
                this.Subject = notification.Subject;
                this.Text = notification.Text;
                this.IncludeJobOwner = notification.IncludeJobOwner;
                this.AttachRawInfo = notification.AttachRawInfo;
                this.EmailSendingInterval = notification.EmailSendingInterval;
                this.MaintenanceThreshold = notification.MaintenanceThreshold;
            }
        }
    }
}
