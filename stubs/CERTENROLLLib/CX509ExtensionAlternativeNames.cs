// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// The subject alternative names extension.
    /// </summary>
    public class CX509ExtensionAlternativeNames : CX509Extension
    {
        public void InitializeEncode(CAlternativeNames pValue)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
