/*
 * Starts the download of a stamp image to a client. The image's relative file name is resolved to
 * a path through the image preset manager. A transfer in the ImageDownload category is started
 * only when a file exists at that path. The return value tells whether the file was found. Both
 * dependencies are required, and a null one throws in the constructor.
 */
namespace De.Lantavo.Server
{
    using System;
    using System.IO;

    using De.DorraRo;
    using De.DorraRo.FileSystem;
    using De.DorraRo.Model;

    using Ninject;

    public class LantavoStampImageManager : ILantavoStampImageManager
    {
        private readonly ILantavoImagePresetManager _imagePresetManager;
        private readonly ILantavoFileTransferManager _fileTransferManager;

        [Inject]
        public LantavoStampImageManager(ILantavoImagePresetManager imagePresetManager, ILantavoFileTransferManager fileTransferManager)
        {
            _imagePresetManager = imagePresetManager ?? throw new ArgumentNullException("imagePresetManager");
            _fileTransferManager = fileTransferManager ?? throw new ArgumentNullException("fileTransferManager");
        }

        /// <summary>
        /// Returns false and starts nothing when the resolved file is missing. A null image throws
        /// ArgumentNullException.
        /// </summary>
        public bool RequestImageDownload(Guid clientId, Guid? customId, LantavoImageEntry image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            var filePath = _imagePresetManager.ResolveImagePath(image.RelativeFileName);

            // File.Exists also returns false for a null or invalid path, or when access is denied,
            // so those cases are reported as "not found".
            var exists = File.Exists(filePath);

            if (exists)
            {
                var fileInfo = new LantavoFileInfo(filePath);

                _fileTransferManager.InitiateFileInteraction(clientId, customId, LantavoInteractionCategory.ImageDownload, fileInfo, null, null);
            }

            return exists;
        }
    }
}
