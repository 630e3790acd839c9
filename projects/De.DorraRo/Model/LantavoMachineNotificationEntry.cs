namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A notification sent on printer events, as presets are exported.
    /// </summary>
    [DataContract]
    public class LantavoMachineNotificationEntry : LantavoNotificationEntry
    {
    }
}
