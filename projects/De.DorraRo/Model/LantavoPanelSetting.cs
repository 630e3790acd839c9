namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// How an area is split into panels across the roll: the mode, the number of panels and the panel width (mm).
    /// </summary>
    [DataContract]
    public class LantavoPanelSetting
    {
        public LantavoPanelSetting()
        {
            this.HorizontalCount = 1;
        }

        [DataMember]
        public LantavoPanelMode HorizontalPanelMode { get; set; }

        [DataMember]
        public int HorizontalCount { get; set; }

        [DataMember]
        public double PanelWidth { get; set; }
    }
}
