namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// The print services of the server. Their sessions, printer assignment and print sets are kept by the session,
    /// target and engine job managers; this class adds nothing to them.
    /// </summary>
    public sealed class LantavoPrintServiceManager : ILantavoPrintServiceManager
    {
    }
}
