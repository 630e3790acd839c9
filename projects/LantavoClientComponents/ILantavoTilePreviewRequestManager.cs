namespace De.Lantavo.Client.Common
{
    using System;
    using System.ComponentModel;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Queues the requests for preview tiles of the pages of a context and tells when the context is busy.
    /// </summary>
    public interface ILantavoTilePreviewRequestManager : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Occurs when a context becomes busy or idle.
        /// </summary>
        event EventHandler<LantavoIsBusyChangedEventArgs> IsBusyChanged;

        /// <summary>
        /// Gets whether the context is busy; null for an unknown context.
        /// </summary>
        bool? IsBusy(Guid customId);

        /// <summary>
        /// Prepares the context with the filters of its tiles; returns whether it was prepared.
        /// </summary>
        bool InitializeManagerFor(Guid customId, LantavoTilePreviewFilterContainer filterContainer);

        /// <summary>
        /// Queues a tile request; returns whether it was accepted.
        /// </summary>
        bool RequestTilePreview(LantavoFileDetail fileDetail, int pageIndex, Guid customId, LantavoGffPreviewTileWithCallback tileWithCallback,
                                LantavoPixelSizeWithScaling previewSizeWithScaling);

        /// <summary>
        /// Drops the previews of the context.
        /// </summary>
        void InvalidatePreviewsFor(Guid customId);
    }
}
