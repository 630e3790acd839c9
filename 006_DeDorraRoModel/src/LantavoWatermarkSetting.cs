namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The watermark of a job area.
    /// </summary>
    [DataContract]
    public class LantavoWatermarkSetting
    {
        [DataMember]
        public string Dummy { get; set; }
    }
}
