using System;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// A graphics engine instance that runs one <see cref="LantavoGffCommand"/> at a time.
    /// </summary>
    public interface ILantavoGraphicsCoreInstance
    {
        /// <summary>
        /// The id of the instance.
        /// </summary>
        int Id { get; }

        /// <summary>
        /// Gets or sets whether the instance is reserved for a command.
        /// </summary>
        bool Busy { get; set; }

        /// <summary>
        /// The command that is running, or null.
        /// </summary>
        LantavoGffCommand CurrentCommand { get; }

        /// <summary>
        /// Whether the instance has started and can run commands.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Starts the command; its end is reported by <see cref="ExecutingCommandFinished"/> or <see cref="ExecutingCommandError"/>.
        /// </summary>
        void ExecuteCommand(LantavoGffCommand gffCommand);

        /// <summary>
        /// Raised when the instance has stopped unexpectedly.
        /// </summary>
        event EventHandler CoreFailed;

        /// <summary>
        /// Raised when the instance has started.
        /// </summary>
        event EventHandler<EventArgs> CoreInitialized;

        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        event EventHandler<LantavoExecutingCommandMultipagePsEventArgs> ExecutingCommandMultipagePs;

        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;
    }
}
