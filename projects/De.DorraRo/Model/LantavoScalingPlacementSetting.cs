using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A scaling together with a placement.
    /// </summary>
    [DataContract]
    public class LantavoScalingPlacementSetting
    {
        [DataMember]
        public LantavoScalingSetting ScalingSetting { get; set; } = new LantavoScalingSetting();

        [DataMember]
        public LantavoPlacementSetting PlacementSetting { get; set; } = new LantavoPlacementSetting();
    }
}
