using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The compression of the image data of one colour depth in an output file.
    /// </summary>
    [DataContract]
    public class LantavoFileCompression
    {
        [DataMember]
        public LantavoFileCompressionMethod Method { get; set; }

        /// <summary>
        /// The quality (JPEG) or level (Zlib) of the method.
        /// </summary>
        [DataMember]
        public int Value { get; set; }

        [DataMember]
        public bool ConfirmOnSubmission { get; set; }
    }
}
