using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A hot-folder preset: a folder whose files are printed as jobs of its user.
    /// </summary>
    [DataContract]
    public class LantavoHotFolderPreset : LantavoListEntry
    {
    }
}
