// Stand-in for EFTracingProvider (a tracing wrapper around an ADO.NET connection), written from its callers in this repository.
namespace EFTracingProvider
{
    /// <summary>
    /// The stage of a traced command.
    /// </summary>
    public enum CommandExecutionStatus
    {
        Executing,
        Finished,
        Failed,
    }
}
