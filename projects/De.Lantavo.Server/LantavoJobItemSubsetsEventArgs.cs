/*
 * Event data that carries a sequence of job item subsets, set once in the constructor.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.Collections.Generic;

    using De.DorraRo.Model;

    public class LantavoJobItemSubsetsEventArgs : EventArgs
        {
            public IEnumerable<LantavoJobItemSubset> JobItemSubsets { get; private set; }

            /// <summary>
            /// The sequence is stored as given, and is not enumerated or copied here.
            /// </summary>
            public LantavoJobItemSubsetsEventArgs(IEnumerable<LantavoJobItemSubset> jobItemSubsets)
            {
                JobItemSubsets = jobItemSubsets;
            }
        }
}
