using System;
using De.DorraRo.Model;

namespace De.DorraRo
{
    /// <summary>
    /// Job result callback; customId links the result back to the submit that caused it.
    /// </summary>
    public interface ILantavoServiceCallbackJobManagement
    {
        /// <summary>
        /// Used to propagate the result of processing a print Set.
        /// </summary>
        /// <param name="result">The result of processing</param>
        /// <param name="customId">A custom id, as passed during submit.("ReportId")</param>
        /// <param name="jobItem">The created job.</param>
        /// <param name="templateId">The id of the template, as passed into the service. May be Guid.Empty</param>
        /// <param name="templateJob">The processed template. May be null.</param>
        void ServiceCallbackHandleJobItemResult(LantavoJobItemResult result, Guid customId, LantavoJobItem jobItem, Guid templateId, LantavoJobItem templateJob);
    }
}
