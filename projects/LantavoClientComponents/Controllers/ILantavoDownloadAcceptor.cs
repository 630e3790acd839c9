namespace De.Lantavo.Client.Common.Controllers
{
    using System;
    using De.DorraRo;
    using De.DorraRo.FileSystem;

    /// <summary>
    /// Takes the files the server sends for an interaction category.
    /// </summary>
    public interface ILantavoDownloadAcceptor
    {
        /// <summary>
        /// Gives the path the file is saved to and whether an existing file is overwritten; null to refuse it.
        /// </summary>
        Tuple<string, bool> GetDownloadPath(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, ILantavoFileInfoBasic fileInfoBasic);

        /// <summary>
        /// Informs that the download finished or was canceled; returns whether the file was taken.
        /// </summary>
        bool InformDownloadFinished(Guid interactionId, Guid? customId, LantavoInteractionCategory interactionCategory, bool canceled, string finalFilePath);
    }
}
