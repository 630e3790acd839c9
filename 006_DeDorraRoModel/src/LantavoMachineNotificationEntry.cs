using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A notification for machine events (paper, toner, waste, web, errors), as preset exports keep them apart.
    /// </summary>
    [DataContract]
    public class LantavoMachineNotificationEntry : LantavoNotificationEntry
    {
    }
}
