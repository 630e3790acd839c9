// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    /// <summary>
    /// Which certificates a PFX export includes.
    /// </summary>
    public enum PFXExportOptions
    {
        PFXExportChainWithRoot = 2,
    }
}
