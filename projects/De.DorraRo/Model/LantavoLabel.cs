namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A text label printed with an area.
    /// </summary>
    [DataContract]
    public class LantavoLabel
    {
        [DataMember]
        public string Text { get; set; }
    }
}
