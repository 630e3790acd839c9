namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Colour a colorant is shown in (0 to 255 a channel).
    /// </summary>
    [DataContract]
    public class LantavoColorantDisplayColor
    {
        [DataMember]
        public byte Red { get; set; }

        [DataMember]
        public byte Green { get; set; }

        [DataMember]
        public byte Blue { get; set; }
    }
}
