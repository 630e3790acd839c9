using System;

namespace De.Lantavo.GraphicsEngine
{
    /// <summary>
    /// Queues graphics engine commands and runs them on the graphics engine cores, the most
    /// urgent first (see <see cref="LantavoGffCommand.CompareTo"/>).
    /// </summary>
    public interface ILantavoGraphicsCoreCommandManager
    {
        /// <summary>Raised when a command has finished.</summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandFinished;

        /// <summary>Raised when a command has failed.</summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandError;

        /// <summary>Raised for each queued command that is taken off the queue before it ran.</summary>
        event EventHandler<LantavoExecutingCommandEventArgs> ExecutingCommandCanceled;

        /// <summary>Raised when the core reserved for the scanner reports a scanner status.</summary>
        event EventHandler<LantavoScannerStatusEventArgs> ScannerStatusReceived;

        /// <summary>
        /// Starts the graphics engine cores; once only, until <see cref="StopEngine"/>.
        /// </summary>
        void Initialize(int numberOfGraphicsEnginesToUse, bool killIdleGraphicsEngines, string graphicsEngineDataPath, string graphicsEngineDebugPath, bool verbose, int maximumTextRenderSize, bool useCheckGamutEx);

        /// <summary>Queues a command for the given parameter and starts it as soon as a core is free (after <see cref="Initialize"/>).</summary>
        void AddCommandFromParameter(LantavoGffCommandParameter commandParameter);

        /// <summary>Takes every queued command off the queue that matches the condition; returns their number.</summary>
        int ClearAllCommands(Func<LantavoGffCommand, bool> condition);

        /// <summary>Reserves a graphics engine core for the scanner.</summary>
        void RequestCoreForScanner();

        /// <summary>Cancels the queued commands and stops every graphics engine core.</summary>
        void StopEngine();
    }
}
