namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// What a printer returned after printing.
    /// </summary>
    [DataContract]
    public class LantavoPrinterReturnInfo
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Message { get; set; }
    }
}
