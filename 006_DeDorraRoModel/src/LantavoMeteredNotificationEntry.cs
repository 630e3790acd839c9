using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A notification for metered reports (meter and maintenance reports), as preset exports keep them apart.
    /// </summary>
    [DataContract]
    public class LantavoMeteredNotificationEntry : LantavoNotificationEntry
    {
    }
}
