using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: a job was opened (e.g. from the job monitor); the view of its job type takes it as its job.
    /// </summary>
    public class LantavoJobOpenedMessageObject
    {
        /// <summary>
        /// Initializes the message with the opened job.
        /// </summary>
        public LantavoJobOpenedMessageObject(Guid jobKey, LantavoJobTypes jobType)
        {
            this.JobKey = jobKey;
            this.JobType = jobType;
        }

        /// <summary>
        /// Gets the key of the opened job.
        /// </summary>
        public Guid JobKey { get; private set; }

        /// <summary>
        /// Gets the type of the opened job.
        /// </summary>
        public LantavoJobTypes JobType { get; private set; }
    }
}
