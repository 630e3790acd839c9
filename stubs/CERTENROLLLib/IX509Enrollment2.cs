// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// Enrols a certificate request and installs the response.
    /// </summary>
    public interface IX509Enrollment2
    {
        string CertificateFriendlyName { get; set; }

        void InitializeFromRequest(CX509CertificateRequestCertificate pRequest);

        string CreateRequest(EncodingType encoding);

        void InstallResponse(InstallResponseRestrictionFlags restrictions, string strResponse, EncodingType encoding, string strPassword);

        string CreatePFX(string strPassword, PFXExportOptions exportOptions, EncodingType encoding);
    }
}
