namespace De.DorraRo.Model
{
    using System.Runtime.Serialization;

    /// <summary>
    /// What the server tells an OpenApi printer about itself: whether its job queue is active.
    /// </summary>
    [DataContract]
    public class LantavoOpenApiServerStatus
    {
        [DataMember]
        public bool QueueActive { get; set; }
    }
}
