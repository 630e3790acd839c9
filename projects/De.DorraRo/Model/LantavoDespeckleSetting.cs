using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// Removal of specks (or filling of holes) in a black and white image.
    /// </summary>
    [DataContract]
    public class LantavoDespeckleSetting
    {
        [DataMember]
        public bool Active { get; set; }

        /// <summary>Counts all 8 neighbours of a pixel instead of 4.</summary>
        [DataMember]
        public bool AllPixelNeighbors { get; set; }

        [DataMember]
        public double FilterSize { get; set; }

        [DataMember]
        public double RelativeAreaSize { get; set; }
    }
}
