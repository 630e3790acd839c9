namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A notification sent as periodic meter report, as presets are exported.
    /// </summary>
    [DataContract]
    public class LantavoMeteredNotificationEntry : LantavoNotificationEntry
    {
    }
}
