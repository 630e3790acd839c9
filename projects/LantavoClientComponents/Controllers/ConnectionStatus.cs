namespace De.Lantavo.Client.Common.Controllers
{
    /// <summary>
    /// The state of the connection to a service (e.g. the scan service).
    /// </summary>
    public enum ConnectionStatus
    {
        /// <summary>No connection was tried yet.</summary>
        Unconnected,

        /// <summary>The service is connected.</summary>
        Connected,

        /// <summary>The connection was lost or closed.</summary>
        Disconnected,
    }
}
