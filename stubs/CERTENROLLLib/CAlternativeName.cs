// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// One subject alternative name.
    /// </summary>
    public class CAlternativeName
    {
        public void InitializeFromString(AlternativeNameType type, string strValue)
        {
            throw CertEnrollNotAvailable.Exception();
        }

        public void InitializeFromRawData(AlternativeNameType type, EncodingType encoding, string strRawData)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
