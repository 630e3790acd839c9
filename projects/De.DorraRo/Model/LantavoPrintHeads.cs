namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Print heads of a printer.
    /// </summary>
    [DataContract]
    public class LantavoPrintHeads
    {
        [DataMember]
        public int Count { get; set; }
    }
}
