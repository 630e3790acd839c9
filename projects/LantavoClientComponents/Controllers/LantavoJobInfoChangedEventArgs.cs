using System;

namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// A job info of the job items controller was added or removed.
    /// </summary>
    public class LantavoJobInfoChangedEventArgs : EventArgs {
        public LantavoJobInfoChangedEventArgs(LantavoJobInfoChangedAction action, Guid jobKey, ILantavoClientJobInfoReadOnly jobInfo) {
            Action = action;
            JobKey = jobKey;
            JobInfo = jobInfo;
        }

        public LantavoJobInfoChangedAction Action { get; private set; }

        public Guid JobKey { get; private set; }

        public ILantavoClientJobInfoReadOnly JobInfo { get; private set; }
    }
}
