/*
 * Contract for making page previews and handing them to clients. The three request methods share a
 * client id, an optional custom id, a file fingerprint and a page index. They differ only in how
 * the size is given: a standard size, an exact pixel size, or tiles with a scaled size and
 * filters.
 */
using System.Collections.Generic;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;

namespace De.Lantavo.Server
{
    public interface ILantavoPreviewManager
    {
        bool RequestStandardPreviewTransfer(
            System.Guid clientId, 
            System.Guid? customId,
            string fileFingerprint,
            int pageIndex,
            LantavoStandardPreviewSize standardPreviewSize);

        bool RequestCustomPreviewTransfer(
            System.Guid clientId,
            System.Guid? customId,
            string fileFingerprint,
            int pageIndex,
            LantavoPixelSize previewSize);

        bool RequestTilePreviewTransfer(
            System.Guid clientId, 
            System.Guid? customId,
            string fileFingerprint,
            int pageIndex,
            IEnumerable<LantavoGffPreviewTile> tiles,
            LantavoPixelSizeWithScaling previewSizeWithScaling,
            LantavoTilePreviewFilterContainer filterContainer);

        /// <summary>
        /// Takes file fingerprints, the same key the request methods use to name a file.
        /// </summary>
        void DeletePreviews(IEnumerable<string> fileFingerprints);
        /// <summary>
        /// Takes request ids, a different key from the file fingerprints used by DeletePreviews.
        /// </summary>
        void CancelPreviewCreation(IEnumerable<System.Guid> requestIds);
        void Initialize();
    }
}
