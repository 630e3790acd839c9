namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A width (X) and length (Y) in millimetres as a printer reports it.
    /// </summary>
    [DataContract]
    public class LantavoSizeTupleBidi
    {
        [DataMember]
        public double X { get; set; }

        [DataMember]
        public double Y { get; set; }
    }
}
