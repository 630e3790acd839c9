using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: the job area to show in the area preview of a job type (null: no single area is selected).
    /// </summary>
    public class LantavoAreaPreviewMessageObject
    {
        private LantavoAreaPreviewMessageObject(LantavoJobArea jobArea, bool selectArea, LantavoJobTypes jobType)
        {
            this.JobArea = jobArea;
            this.SelectArea = selectArea;
            this.JobType = jobType;
        }

        /// <summary>
        /// Gets the job area to show, or null.
        /// </summary>
        public LantavoJobArea JobArea { get; private set; }

        /// <summary>
        /// Gets whether the area is to be shown selected (asked for by the user) rather than only shown.
        /// </summary>
        public bool SelectArea { get; private set; }

        /// <summary>
        /// Gets the job type of the view that sent the message.
        /// </summary>
        public LantavoJobTypes JobType { get; private set; }

        /// <summary>
        /// Creates the message for a job area of a job type.
        /// </summary>
        public static LantavoAreaPreviewMessageObject CreateFromJobArea(LantavoJobArea jobArea, bool selectArea, LantavoJobTypes jobType)
        {
            return new LantavoAreaPreviewMessageObject(jobArea, selectArea, jobType);
        }
    }
}
