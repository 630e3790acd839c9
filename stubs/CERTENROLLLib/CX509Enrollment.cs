// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// The enrolment object.
    /// </summary>
    public class CX509Enrollment : IX509Enrollment2
    {
        public string CertificateFriendlyName { get; set; }

        public void InitializeFromRequest(CX509CertificateRequestCertificate pRequest)
        {
            throw CertEnrollNotAvailable.Exception();
        }

        public string CreateRequest(EncodingType encoding)
        {
            throw CertEnrollNotAvailable.Exception();
        }

        public void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword)
        {
            throw CertEnrollNotAvailable.Exception();
        }

        public string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding)
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
