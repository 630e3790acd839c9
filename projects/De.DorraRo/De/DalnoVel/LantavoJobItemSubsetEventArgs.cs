/*
 * Carries a job item subset to handlers of subset-increment events; the constructor stores the
 * argument without a null check, and the private setter keeps it fixed afterwards.
 */
namespace De.DalnoVel
{
    using System;

    using De.DorraRo.Model;

    /// <summary>
    /// A event args object for job item subset increments.
    /// </summary>
    public class LantavoJobItemSubsetEventArgs : EventArgs
    {
        /// <summary>Gets the job item subset.</summary>
        public LantavoJobItemSubset JobItemSubset { get; private set; }

        /// <summary>
        /// C'tor.
        /// </summary>
        /// <param name="jobItemSubset">The job item subset. Can not be null.</param>
        public LantavoJobItemSubsetEventArgs(LantavoJobItemSubset jobItemSubset)
        {
            this.JobItemSubset = jobItemSubset;
        }
    }
}
