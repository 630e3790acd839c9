namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// A folder of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFolder : LantavoFinishingDeviceBase
    {

    }
}
