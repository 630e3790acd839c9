namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A tag of print modes naming graphics and quality mode.
    /// </summary>
    [DataContract]
    public class LantavoPrintModeTag : LantavoTag
    {
        [DataMember]
        public string GraphicsMode { get; set; }

        [DataMember]
        public string QualityMode { get; set; }
    }
}
