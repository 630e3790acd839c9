namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A width (X) and length (Y) in millimetres; the base of the media sizes, so that media
    /// sizes and loaded media are checked against a job alike.
    /// </summary>
    [DataContract]
    public class LantavoSizeTuple
    {
        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }
    }
}
