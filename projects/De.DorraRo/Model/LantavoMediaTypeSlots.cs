namespace De.DorraRo.Model
{
    using System.Collections.ObjectModel;
    using System.Linq;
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
        /// True when the slots exist and no slot number is used twice.
        /// </summary>
        public bool IsValid()
        {
            return this.Entry != null && this.Entry.Select(x => x.SlotNumber).Distinct().Count() == this.Entry.Count;
        }

        /// <summary>
        /// An instance without slots that is valid to use.
        /// </summary>
        public static LantavoMediaTypeSlots EmptyValidInstance()
        {
            return new LantavoMediaTypeSlots { Entry = new ObservableCollection<LantavoMediaTypeSlot>() };
        }
    }
}
