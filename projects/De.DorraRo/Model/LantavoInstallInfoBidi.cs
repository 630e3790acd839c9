namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Whether a printer part is installed.
    /// </summary>
    [DataContract]
    public class LantavoInstallInfoBidi
    {
        [DataMember]
        public bool Installed { get; set; }
    }
}
