// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    using System;

    /// <summary>
    /// The exception every enrolment operation throws.
    /// </summary>
    internal static class CertEnrollNotAvailable
    {
        public static NotSupportedException Exception()
        {
            return new NotSupportedException("Certificate enrolment (CertEnroll) is a Windows service and is not available on this platform.");
        }
    }
}
