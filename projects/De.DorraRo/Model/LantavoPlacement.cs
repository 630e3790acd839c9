using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How a printer places images on its rolls: the anchor across the roll, automatic rotation
    /// and the largest waste (millimetres) it accepts, -1 for any.
    /// </summary>
    [DataContract]
    public class LantavoPlacement
    {
        [DataMember]
        public LantavoAnchorRoll AnchorRoll { get; set; }

        [DataMember]
        public LantavoAutoRotation AutoRotation { get; set; }

        [DataMember]
        public double MaximumWastage { get; set; } = -1;

        /// <summary>
        /// Takes over the configured values of another placement (e.g. of the printer before an
        /// upgrade).
        /// </summary>
        public void Merge(LantavoPlacement other)
        {
            if (other != null)
            {
                this.AnchorRoll = other.AnchorRoll;
                this.AutoRotation = other.AutoRotation;
                this.MaximumWastage = other.MaximumWastage;
            }
        }
    }
}
