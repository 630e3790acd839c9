using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A notification for job events (received, done, failed), as preset exports keep them apart.
    /// </summary>
    [DataContract]
    public class LantavoJobNotificationEntry : LantavoNotificationEntry
    {
    }
}
