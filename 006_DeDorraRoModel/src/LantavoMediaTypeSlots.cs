namespace De.DorraRo.Model
{
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// The media type slots of a printer.
    /// </summary>
    [DataContract]
    public class LantavoMediaTypeSlots
    {
        [DataMember]
        public ObservableCollection<LantavoMediaTypeSlot> Entry { get; set; }

        /// <summary>
        /// An instance without slots that is valid to use.
        /// </summary>
        public static LantavoMediaTypeSlots EmptyValidInstance()
        {
            return new LantavoMediaTypeSlots { Entry = new ObservableCollection<LantavoMediaTypeSlot>() };
        }
    }
}
