namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// A tag of media or print modes: a list entry (id, display name, localization key, active flag, tag type) of the
    /// tag presets.
    /// </summary>
    [DataContract]
    public class LantavoTag : LantavoListEntry
    {
    }
}
