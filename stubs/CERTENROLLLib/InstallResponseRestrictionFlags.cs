// Stand-in for CERTENROLLLib (the COM interop of Windows certificate enrolment), written from its callers in this repository.
// Certificate enrolment is a Windows service: every operation reports that it is not available here.
namespace CERTENROLLLib
{
    using System;

    /// <summary>
    /// What an installed response may contain.
    /// </summary>
    [Flags]
    public enum InstallResponseRestrictionFlags
    {
        AllowUntrustedCertificate = 2,
    }
}
