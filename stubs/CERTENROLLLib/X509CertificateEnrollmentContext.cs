// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// The store a certificate request is made for.
    /// </summary>
    public enum X509CertificateEnrollmentContext
    {
        ContextMachine = 2,
    }
}
