/*
 * Serializable record of one counter reset: its time, the reset action, and one counter snapshot
 * each from the controller and the printer.
 */
using System;
using System.Runtime.Serialization;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// The data contract serializer writes these four internal properties because each is marked
    /// DataMember.
    /// </summary>
    [DataContract]
    internal class LantavoCounterResetTrace
    {
        [DataMember]
        internal DateTime Timestamp { get; set; }

        [DataMember]
        internal LantavoHostPrinterCounterReset Action { get; set; }

        [DataMember]
        internal LantavoOpenApiCounters ControllerValues { get; set; }

        [DataMember]
        internal LantavoOpenApiCounters PrinterValues { get; set; }
    }
}
