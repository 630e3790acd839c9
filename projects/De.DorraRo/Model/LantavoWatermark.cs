namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The watermark of an area; it holds only a placeholder value so far.
    /// </summary>
    [DataContract]
    public class LantavoWatermark
    {
        [DataMember]
        public string Dummy { get; set; }
    }
}
