namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;

    /// <summary>
    /// Verifies and installs the software updates the server sends.
    /// </summary>
    public interface ILantavoSoftwareUpdateController : ILantavoController, ILantavoServiceCallbackSoftwareUpdate, IDisposable
    {
        /// <summary>
        /// Gets a value indicating whether the program must restart for an installed update.
        /// </summary>
        bool RestartRequired { get; }

        /// <summary>
        /// Gets the directory the update packages are kept in.
        /// </summary>
        string LocalFileStorageDirectory { get; }

        /// <summary>
        /// Stops the update handling.
        /// </summary>
        void Stop();
    }
}
