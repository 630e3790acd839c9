namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// The label text of a job area.
    /// </summary>
    [DataContract]
    public class LantavoLabelSetting
    {
        [DataMember]
        public string Text { get; set; }
    }
}
