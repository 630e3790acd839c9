using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModelHelpers
{
    /// <summary>
    /// Message: a job file's row was expanded (its pages shown) or reduced in a job list.
    /// </summary>
    public class LantavoExpandReduceJobFileMessageObject
    {
        /// <summary>
        /// Initializes the message with the new state and the job file.
        /// </summary>
        public LantavoExpandReduceJobFileMessageObject(bool isExpanded, LantavoJobFile jobFile)
        {
            this.IsExpanded = isExpanded;
            this.JobFile = jobFile;
        }

        /// <summary>
        /// Gets whether the job file's row is expanded.
        /// </summary>
        public bool IsExpanded { get; private set; }

        /// <summary>
        /// Gets the job file.
        /// </summary>
        public LantavoJobFile JobFile { get; private set; }
    }
}
