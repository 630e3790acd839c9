namespace De.DorraRo.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Tells which target changed and how.
    /// </summary>
    [DataContract]
    public class LantavoTargetChangedEventArgs : EventArgs
    {
        public LantavoTargetChangedEventArgs(long targetId, LantavoTargetChangeTypes changeType)
        {
            this.TargetId = targetId;
            this.ChangeType = changeType;
        }

        [DataMember]
        public long TargetId { get; private set; }

        [DataMember]
        public LantavoTargetChangeTypes ChangeType { get; private set; }
    }
}
