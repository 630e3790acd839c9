namespace De.Lantavo.Server
{
    /// <summary>
    /// The print services (the clients that host printers) of the server.
    /// </summary>
    public interface ILantavoPrintServiceManager
    {
    }
}
