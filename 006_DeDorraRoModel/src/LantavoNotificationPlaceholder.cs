using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A placeholder that notification texts may contain, for the events it has a value for.
    /// </summary>
    [DataContract]
    public class LantavoNotificationPlaceholder : LantavoPlaceholder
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
