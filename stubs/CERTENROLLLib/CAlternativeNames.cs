// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// A list of subject alternative names.
    /// </summary>
    public class CAlternativeNames
    {
        public void Add(CAlternativeName pVal)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
