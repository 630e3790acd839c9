using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.Common.Controllers {
    /// <summary>
    /// A job item of the job items controller was added, removed or replaced: the old item is set
    /// for Remove and Replace, the new one for Add and Replace.
    /// </summary>
    public class LantavoJobItemChangedEventArgs : EventArgs {
        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem jobItem, LantavoJobItemResult result)
            : this(action, jobKey, action == LantavoJobItemChangedAction.Remove ? jobItem : null, action == LantavoJobItemChangedAction.Remove ? null : jobItem, result) {
        }

        public LantavoJobItemChangedEventArgs(LantavoJobItemChangedAction action, Guid jobKey, LantavoJobItem oldJobItem, LantavoJobItem newJobItem, LantavoJobItemResult result) {
            Action = action;
            JobKey = jobKey;
            OldJobItem = oldJobItem;
            NewJobItem = newJobItem;
            Result = result;
        }

        public LantavoJobItemChangedAction Action { get; private set; }

        public Guid JobKey { get; private set; }

        public LantavoJobItem OldJobItem { get; private set; }

        public LantavoJobItem NewJobItem { get; private set; }

        public LantavoJobItemResult Result { get; private set; }
    }
}
