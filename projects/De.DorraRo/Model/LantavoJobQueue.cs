namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The job queues of the server.
    /// </summary>
    [DataContract]
    public enum LantavoJobQueue
    {
        [EnumMember]
        Queue,
        [EnumMember]
        HistoryQueue,
        [EnumMember]
        StoredJobsQueue,
    }
}
