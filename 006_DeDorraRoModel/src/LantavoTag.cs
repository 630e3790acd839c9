namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;
    using De.DorraRo;

    /// <summary>
    /// A tag of media or print modes: an entry of the media and print-mode tag lists.
    /// </summary>
    [DataContract]
    public class LantavoTag : LantavoListEntry
    {
    }
}
