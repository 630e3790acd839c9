using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// One key and its value of a setup string of the graphics engine.
    /// </summary>
    [DataContract]
    public class LantavoSetupStringKeyValue
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Value { get; set; }
    }
}
