using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A font that a file names, and the font that the graphics engine renders in its place.
    /// </summary>
    [DataContract]
    public class LantavoFont
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string ReplaceFontName { get; set; }
    }
}
