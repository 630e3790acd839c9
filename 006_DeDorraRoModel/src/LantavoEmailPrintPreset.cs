using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// An e-mail print preset: a mailbox whose attachments are printed as jobs of its user.
    /// </summary>
    [DataContract]
    public class LantavoEmailPrintPreset : LantavoListEntry
    {
    }
}
