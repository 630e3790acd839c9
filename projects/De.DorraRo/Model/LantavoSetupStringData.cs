using System.Runtime.Serialization;

namespace De.DorraRo.Model
{
    /// <summary>
    /// A setup string of the graphics engine as stored with a job.
    /// </summary>
    [DataContract]
    public class LantavoSetupStringData
    {
        [DataMember]
        public long Id { get; set; }

        [DataMember]
        public string SetupString { get; set; }
    }
}
