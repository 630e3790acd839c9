// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// Flags of an algorithm lookup.
    /// </summary>
    public enum AlgorithmFlags
    {
        AlgorithmFlagsNone = 0,
    }
}
