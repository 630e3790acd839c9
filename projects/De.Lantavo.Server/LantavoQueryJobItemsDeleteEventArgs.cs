/*
 * Event data naming a target id, a job item id and a new processing status. All three are set once
 * in the constructor and are read-only outside the class.
 */
namespace De.Lantavo.Server
{
    using System;

    using De.DorraRo;
    using De.DorraRo.Model;

    public class LantavoQueryJobItemsDeleteEventArgs : EventArgs
    {
        public long TargetId { get; private set; }

        public long JobItemId { get; private set; }

        public LantavoProcessingStatuses NewStatus { get; private set; }

        /// <summary>
        /// Each argument goes into the property of the same meaning. The assignment order has no
        /// effect.
        /// </summary>
        public LantavoQueryJobItemsDeleteEventArgs(long targetId, long jobItemId, LantavoProcessingStatuses newStatus)
        {
            JobItemId = jobItemId;
            TargetId = targetId;
            NewStatus = newStatus;
        }
    }
}
