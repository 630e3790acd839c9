namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A placeholder that the text of a notification may hold in braces, and the events it has a value for.
    /// </summary>
    [DataContract]
    public class LantavoNotificationPlaceholder : LantavoListEntry
    {
        private LantavoNotificationTypes _notificationEvents;

        [DataMember]
        public LantavoNotificationTypes NotificationEvents
        {
            get { return this._notificationEvents; }
            set { this.SetField(ref this._notificationEvents, value); }
        }
    }
}
