namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The finishing devices of a printer.
    /// </summary>
    [DataContract]
    public class LantavoFinishingDevices
    {
        [DataMember]
        public ObservableCollection<LantavoFinishingDeviceBase> Items { get; set; }
    }
}
