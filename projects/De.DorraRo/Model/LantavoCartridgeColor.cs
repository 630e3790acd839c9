namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Colour of a cartridge.
    /// </summary>
    [DataContract]
    public class LantavoCartridgeColor
    {
        [DataMember]
        public LantavoColorantColor Color { get; set; }

        [DataMember]
        public LantavoColorantDisplayColor DisplayColor { get; set; }
    }
}
