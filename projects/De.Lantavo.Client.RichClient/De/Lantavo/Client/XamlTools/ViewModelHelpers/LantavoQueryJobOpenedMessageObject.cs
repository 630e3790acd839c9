using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message sent before a job is opened: the view of its job type tells whether it may give up its current job.
    /// </summary>
    public class LantavoQueryJobOpenedMessageObject
    {
        /// <summary>
        /// Initializes the query for a job of the given type; opening is allowed until a view refuses it.
        /// </summary>
        public LantavoQueryJobOpenedMessageObject(LantavoJobTypes jobType)
        {
            this.JobType = jobType;
            this.AllowJobOpen = true;
        }

        /// <summary>
        /// Gets the type of the job to open.
        /// </summary>
        public LantavoJobTypes JobType { get; private set; }

        /// <summary>
        /// Gets or sets whether the job may be opened.
        /// </summary>
        public bool AllowJobOpen { get; set; }
    }
}
