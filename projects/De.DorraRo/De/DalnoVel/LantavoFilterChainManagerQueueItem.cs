/*
 * Holds one unit of queued analysis work: the job area, the relative rectangle of the image to
 * analyze, and the callback that receives the resulting histogram together with that same job
 * area. The constructor rejects null for all three, and the setters are private, so a built item
 * is always complete and cannot be reassigned from outside.
 */
namespace De.DalnoVel
{
    using System;

    using De.DorraRo.Model;

    /// <summary>
    /// A filter chain manager queue item. It consists of the area
    /// to analyze and the finish callback to call.
    /// </summary>
    public class LantavoFilterChainManagerQueueItem
    {
        /// <summary>Gets the job area.</summary>
        public LantavoJobArea JobArea { get; private set; }

        /// <summary>Gets the part of the image.</summary>
        public LantavoRelativeRectangle Rectangle { get; private set; }

        /// <summary>Gets the finish callback.</summary>
        public Action<LantavoHistogram, LantavoJobArea> FinishCallback { get; private set; }

        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="jobArea">The job area (not null!).</param>
        /// <param name="rectangle">The part of the image (not null!).</param>
        /// <param name="finishCallback">The finish callback (not null!).</param>
        public LantavoFilterChainManagerQueueItem(LantavoJobArea jobArea, LantavoRelativeRectangle rectangle, Action<LantavoHistogram, LantavoJobArea> finishCallback)
        {
            if (jobArea == null)
            {
                throw new ArgumentNullException("jobArea");
            }

            if (rectangle == null)
            {
                throw new ArgumentNullException("rectangle");
            }

            if (finishCallback == null)
            {
                throw new ArgumentNullException("finishCallback");
            }

            // Assignment happens only after all three checks pass, so a bad argument never leaves
            // a partly filled item.
            this.JobArea = jobArea;
            this.Rectangle = rectangle;
            this.FinishCallback = finishCallback;
        }
    }
}
