namespace De.Lantavo.Client.Common.Controllers
{
    using De.Lantavo.Client.Common.Controllers;

    /// <summary>
    /// Keeps the client's graphics engine in the version of the server's.
    /// </summary>
    public interface ILantavoGraphicsEngineController : ILantavoController, ILantavoDownloadAcceptor
    {
        /// <summary>
        /// Gets the local graphics engine; null while it is not started.
        /// </summary>
        ILantavoGraphicsEngineProvider GraphicsEngineProvider { get; }

        /// <summary>
        /// Asks the server to send its graphics engine.
        /// </summary>
        void RequestGraphicsEngineDownload();

        /// <summary>
        /// Gets the version of the server's graphics engine.
        /// </summary>
        string GetServerGraphicsEngineVersion();

        /// <summary>
        /// Starts the local graphics engine; returns whether it runs.
        /// </summary>
        bool StartGraphicsEngineProvider();
    }
}
