namespace De.Lantavo.Client.Common.Controllers
{
    using System;

    /// <summary>
    /// Keeps the media of the targets of the server.
    /// </summary>
    public interface ILantavoMediaInfoController : ILantavoController, ILantavoMediaInfoSubsetProvider
    {
        /// <summary>
        /// Occurs when the media of the targets were read again.
        /// </summary>
        event EventHandler<EventArgs> MediaInfoSubsetsForTargetChanged;
    }
}
