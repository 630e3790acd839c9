namespace De.DorraRo.Model
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The media sizes of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMediaSizeList
    {
        [DataMember]
        public ObservableCollection<LantavoMediaSize> MediaSizes { get; set; }
    }
}
