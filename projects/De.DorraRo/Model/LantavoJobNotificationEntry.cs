namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A notification sent on job events, as presets are exported.
    /// </summary>
    [DataContract]
    public class LantavoJobNotificationEntry : LantavoNotificationEntry
    {
    }
}
