// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// How a distinguished name is encoded.
    /// </summary>
    public enum X500NameFlags
    {
        XCN_CERT_NAME_STR_NONE = 0,
    }
}
