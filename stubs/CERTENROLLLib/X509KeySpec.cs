// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// What a private key is used for.
    /// </summary>
    public enum X509KeySpec
    {
        XCN_AT_KEYEXCHANGE = 1,
    }
}
