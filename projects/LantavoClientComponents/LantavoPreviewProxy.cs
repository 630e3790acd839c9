namespace De.Lantavo.Client.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using De.DorraRo;
    using De.DorraRo.Model;
    using De.Lantavo.Client.Common.Controllers;
    using De.Lantavo.GraphicsEngine;

    /// <summary>
    /// Asks the server to create previews; the server sends them as downloads of the preview category.
    /// </summary>
    public class LantavoPreviewProxy : ILantavoPreviewProxy
    {
        private readonly ILantavoCommunicationContext _communicationContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoPreviewProxy"/> class.
        /// </summary>
        public LantavoPreviewProxy(ILantavoCommunicationContext communicationContext)
        {
            this._communicationContext = communicationContext ?? throw new ArgumentNullException(nameof(communicationContext));
        }

        /// <inheritdoc />
        public bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoStandardPreviewSize standardPreviewSize, Guid customId)
        {
            return this._communicationContext.Execute(service => service.ServiceRequestStandardPreviewTransfer(customId, fileFingerprint, pageIndex, standardPreviewSize),
                                                      "service.ServiceRequestStandardPreviewTransfer()", nameof(this.RequestPreviewTransfer));
        }

        /// <inheritdoc />
        public bool RequestPreviewTransfer(string fileFingerprint, int pageIndex, LantavoPixelSize previewSize, Guid customId)
        {
            return this._communicationContext.Execute(service => service.ServiceRequestCustomPreviewTransfer(customId, fileFingerprint, pageIndex, previewSize),
                                                      "service.ServiceRequestCustomPreviewTransfer()", nameof(this.RequestPreviewTransfer));
        }

        /// <inheritdoc />
        public bool RequestTilePreviewTransfer(string fileFingerprint, int pageIndex, IEnumerable<LantavoGffPreviewTile> tiles, LantavoPixelSizeWithScaling previewSizeWithScaling,
                                               Guid customId, LantavoTilePreviewFilterContainer filterContainer)
        {
            var tileList = tiles?.ToList();
            return this._communicationContext.Execute(service => service.ServiceRequestTilePreviewTransfer(customId, fileFingerprint, pageIndex, tileList, previewSizeWithScaling, filterContainer),
                                                      "service.ServiceRequestTilePreviewTransfer()", nameof(this.RequestTilePreviewTransfer));
        }

        /// <inheritdoc />
        public void CancelPreviewCreation(IEnumerable<Guid> requestIds)
        {
            var ids = requestIds?.ToList();
            this._communicationContext.Execute(service => service.ServiceCancelPreviewCreation(ids), "service.ServiceCancelPreviewCreation()", nameof(this.CancelPreviewCreation));
        }
    }
}
