namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer queue of the operating system.
    /// </summary>
    [DataContract]
    public class LantavoConnectionWindowsPrinter : LantavoConnectionBase
    {
        [DataMember]
        public string PrinterName { get; set; }
    }
}
