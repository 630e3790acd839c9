namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.Generic;
    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Runs the graphics engine in the client: file detection and previews without the server.
    /// </summary>
    public interface ILantavoGraphicsEngineProvider
    {
        /// <summary>
        /// Occurs when the file detail of a detection is initialized.
        /// </summary>
        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsInitialized;

        /// <summary>
        /// Occurs when the file detail of a detection is finished.
        /// </summary>
        event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsDone;

        /// <summary>
        /// Occurs when a page detail of a detection is available.
        /// </summary>
        event EventHandler<LantavoGraphicsEngineProviderPageDetailEventArgs> PageDetailAvailable;

        /// <summary>
        /// Gets a value indicating whether the graphics engine is initialized.
        /// </summary>
        bool Initialized { get; }

        /// <summary>
        /// Gets the version of the local graphics engine.
        /// </summary>
        string GraphicsEngineVersion { get; }

        /// <summary>
        /// Initializes the graphics engine.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Creates the preview of a page.
        /// </summary>
        void CreatePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, string previewPath, LantavoStandardPreviewSize standardPreviewSize, Action<bool> previewCallback);

        /// <summary>
        /// Creates preview tiles of a page.
        /// </summary>
        void CreateTilePreview(Guid customId, LantavoFileDetail fileDetail, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithAoiAndScaling,
                               LantavoTilePreviewFilterContainer filterContainer, Action<bool> previewCallback);

        /// <summary>
        /// Cancels the previews of the contexts.
        /// </summary>
        void CancelPreviewCreation(IEnumerable<Guid> customIds);

        /// <summary>
        /// Detects the file detail of a file.
        /// </summary>
        void CalculateFileDetails(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, bool isExtended, bool detectColor);

        /// <summary>
        /// Cancels the detections.
        /// </summary>
        void CancelFileDetailCalculation(IEnumerable<Guid> interactionIds);

        /// <summary>
        /// Deletes the local graphics engine; returns whether it was deleted.
        /// </summary>
        bool EraseGraphicsEngine();

        /// <summary>
        /// Forgets the version of the local graphics engine.
        /// </summary>
        void EraseGraphicsEngineVersion();

        /// <summary>
        /// Stops the graphics engine.
        /// </summary>
        void StopGraphicsEngine();

        /// <summary>
        /// Gets a value indicating whether the client can detect the file.
        /// </summary>
        bool CanDoDetectionInClient(ILantavoFileInfoBasic fileInfo);

        /// <summary>
        /// Gets a value indicating whether the client can detect the file of the detail.
        /// </summary>
        bool CanDoDetectionInClient(LantavoFileDetail fileDetail);

        /// <summary>
        /// Gets a value indicating whether the client can create previews of the file.
        /// </summary>
        bool CanDoPreviewInClient(LantavoFileDetail fileDetail);
    }
}
