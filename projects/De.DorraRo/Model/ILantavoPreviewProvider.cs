namespace De.DorraRo.Model
{
    using System.Collections.Generic;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Requests previews and preview tiles of files and cancels them.
    /// </summary>
    public interface ILantavoPreviewProvider
    {
        void CancelPreviewRequest(IEnumerable<string> fileIdentifiers);

        void CancelTilePreviewRequest(IEnumerable<string> fileIdentifiers);

        void RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTileWithCallback> tilesWithCallbacks, LantavoPixelSizeWithScaling previewSizeWithScaling, LantavoTilePreviewFilterContainer filterContainer);

        bool DeletePreviewSubdirectory(string subdirectory);
    }
}
