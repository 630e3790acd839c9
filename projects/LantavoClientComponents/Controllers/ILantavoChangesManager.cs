namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;

    /// <summary>
    /// Receives the server's change notices and runs the executors registered for them.
    /// </summary>
    public interface ILantavoChangesManager : ILantavoServiceCallbackChanges
    {
        /// <summary>
        /// Occurs when the server reported changes.
        /// </summary>
        event EventHandler<LantavoChangesEventArgs> ChangesReceived;

        /// <summary>
        /// Registers the executors of the dictionary for their changes.
        /// </summary>
        void RegisterChanges(ChangeDictionary changeDictionary);
    }
}
