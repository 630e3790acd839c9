// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    using System;

    /// <summary>
    /// The operations a private key allows.
    /// </summary>
    [Flags]
    public enum X509PrivateKeyUsageFlags
    {
        XCN_NCRYPT_ALLOW_DECRYPT_FLAG = 1,
        XCN_NCRYPT_ALLOW_KEY_AGREEMENT_FLAG = 4,
    }
}
