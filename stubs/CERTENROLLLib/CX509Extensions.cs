// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// The extensions of a certificate request.
    /// </summary>
    public class CX509Extensions
    {
        public void Add(CX509Extension pVal)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
