namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.Generic;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Asks the server to create previews and send them to the client.
    /// </summary>
    public interface ILantavoPreviewProxy
    {
        /// <summary>
        /// Asks for the preview of a page in a standard size; returns whether the server takes the request.
        /// </summary>
        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Guid customId);

        /// <summary>
        /// Asks for the preview of a page in the size; returns whether the server takes the request.
        /// </summary>
        bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid customId);

        /// <summary>
        /// Asks for preview tiles of a page; returns whether the server takes the request.
        /// </summary>
        bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling,
                                        Guid customId, LantavoTilePreviewFilterContainer filterContainer);

        /// <summary>
        /// Cancels the preview requests.
        /// </summary>
        void CancelPreviewCreation(IEnumerable<Guid> requestIds);
    }
}
