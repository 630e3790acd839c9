using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A placeholder that stamp texts may contain; it is replaced by its value when the stamp is
    /// printed.
    /// </summary>
    [DataContract]
    public class LantavoPlaceholder : LantavoListEntry
    {
    }
}
