using System;

namespace De.DorraRo
{
    /// <summary>
    /// Settings callbacks; the test mail result is matched to its request by interactionId.
    /// </summary>
    public interface ILantavoServiceCallbackSetting
    {
        /// <summary>
        /// Testmail of settings
        /// </summary>
        void ServiceCallbackReportTestEmailResult(Guid interactionId, int smtpResult);
    }
}
