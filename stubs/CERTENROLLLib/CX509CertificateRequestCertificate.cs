// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    using System;

    /// <summary>
    /// A request for a self-signed certificate.
    /// </summary>
    public class CX509CertificateRequestCertificate
    {
        public CX500DistinguishedName Subject { get; set; }

        public CX500DistinguishedName Issuer { get; set; }

        public CX509Extensions X509Extensions { get; } = new CX509Extensions();

        public DateTime NotBefore { get; set; }

        public DateTime NotAfter { get; set; }

        public CObjectId HashAlgorithm { get; set; }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext context, IX509PrivateKey pPrivateKey, string strTemplateName)
        {
            throw CertEnrollNotAvailable.Exception();
        }

        public void Encode()
        {
            throw CertEnrollNotAvailable.Exception();
        }
    }
}
