using System;
using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// How print jobs flow through the printer: delays between sets, separator sheets and the
    /// tolerance when matching roll widths.
    /// </summary>
    [DataContract]
    public class LantavoWorkflowSetting
    {
        [DataMember]
        public TimeSpan DelayBetweenSets { get; set; }

        /// <summary>
        /// The job information printed on a job separator sheet.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabelFields PrintJobSeparatorFields { get; set; }

        /// <summary>
        /// The job information printed on a set separator sheet.
        /// </summary>
        [DataMember]
        public LantavoTechnicalLabelFields PrintSetSeparatorFields { get; set; }

        /// <summary>
        /// How much (millimetres) a roll may be wider than the image and still count as fitting.
        /// </summary>
        [DataMember]
        public double RollWidthTolerance { get; set; }

        /// <summary>
        /// The height of a separator sheet in millimetres.
        /// </summary>
        [DataMember]
        public double SeparatorSheetHeight { get; set; } = 210.0;

        [DataMember]
        public LantavoSeparatorSheetHeightMode SeparatorSheetHeightMode { get; set; }
    }
}
