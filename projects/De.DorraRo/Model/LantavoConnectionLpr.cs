namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// A printer reached by LPR.
    /// </summary>
    [DataContract]
    public class LantavoConnectionLpr : LantavoConnectionBase
    {
        [DataMember]
        public string Hostname { get; set; }

        [DataMember]
        public string Queue { get; set; }

        [DataMember]
        public string UserName { get; set; }

        [DataMember]
        public int Size { get; set; }
    }
}
