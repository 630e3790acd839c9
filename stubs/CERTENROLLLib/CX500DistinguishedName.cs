// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// A distinguished name (subject or issuer).
    /// </summary>
    public class CX500DistinguishedName
    {
        public void Encode(string strName, X500NameFlags nameFlags)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
