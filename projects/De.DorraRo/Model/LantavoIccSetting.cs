using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour management of a print quality setting: input profiles by colour profile id and
    /// how they are applied.
    /// </summary>
    [DataContract]
    public class LantavoIccSetting
    {
        [DataMember]
        public int RgbInputProfileId { get; set; }

        [DataMember]
        public bool RgbUseEmbeddedProfile { get; set; }

        [DataMember]
        public bool UseFastColor { get; set; }

        [DataMember]
        public bool UseX3Profile { get; set; }

        [DataMember]
        public int CmykInputProfileId { get; set; }

        [DataMember]
        public bool CmykUseEmbeddedProfile { get; set; }

        [DataMember]
        public bool DisableColorManagementForDeviceCmyk { get; set; }

        [DataMember]
        public bool EnableOverprint { get; set; }

        [DataMember]
        public LantavoRenderingIntent RenderingIntent { get; set; }
    }
}
