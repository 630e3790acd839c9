// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// The text encoding of binary data.
    /// </summary>
    public enum EncodingType
    {
        XCN_CRYPT_STRING_BASE64 = 1,
    }
}
