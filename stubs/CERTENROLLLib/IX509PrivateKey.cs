// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// A private key to be created by a cryptographic provider.
    /// </summary>
    public interface IX509PrivateKey
    {
        string ProviderName { get; set; }

        int Length { get; set; }

        X509KeySpec KeySpec { get; set; }

        X509PrivateKeyUsageFlags KeyUsage { get; set; }

        bool MachineContext { get; set; }

        X509PrivateKeyExportFlags ExportPolicy { get; set; }

        void Create();
    }
}
