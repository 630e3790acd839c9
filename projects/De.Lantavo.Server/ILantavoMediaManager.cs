using De.DorraRo;
using De.DorraRo.Model;
using System;
using System.Collections.Generic;

namespace De.Lantavo.Server
{
    public interface ILantavoMediaManager
    {
        /// <summary>
        /// Must be called before use, because ICC downloads go through the file transfer manager.
        /// </summary>
        void Initialize(ILantavoFileTransferManager fileTransferManager);

        /// <summary>
        /// A job object resolves through its media and print mode identifier to a versioned path.
        /// </summary>
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoJobObject jobObject);
        LantavoMediaPrintModeVersionPath GetMediaPrintModeVersionPath(LantavoMediaPrintModeIdentifier mediaPrintModeIdentifier);

        /// <summary>
        /// This method if for the admin only. the normal user (on client side) uses GetMediaInfosByPrinterIdSubset because I need to retrieve a certain subset
        /// </summary>
        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByTargetId(long targetId);

        IEnumerable<LantavoMediaInfoSubset> GetMediaInfoSubsetsByMediaGroupId(long mediaGroupId);

        /// <summary>
        /// Media is always addressed by the pair of mediaId and mediaGroupId; the id alone is not
        /// unique.
        /// </summary>
        void SetUserMediaTags(long mediaId, long mediaGroupId, IEnumerable<int> tags);

        /// <summary>
        /// Maps each tag to the print mode used for it.
        /// </summary>
        void SetUserPrintModeTags(LantavoMediaIdentifier mediaIdentifier, IDictionary<int, int> printModeForTag);

        void AddMediaPackage(string filePath, long printerId);

        /// <summary>
        /// Writes every media file of a media templates folder again in the current format; gives the files written.
        /// </summary>
        IEnumerable<string> UpgradeExistingMediaToLatestVersion(string mediaTemplatesPath, long mediaGroupId);

        IEnumerable<LantavoMediaInfoSubset> GetMediaTemplateSubsetsByTargetId(long targetId);

        /// <summary>
        /// Returns an id not yet used by any media of the target.
        /// </summary>
        long GetUniqueMediaIdForTarget(long targetId);

        LantavoMediaInfo GetMediaInfo(LantavoMediaIdentifier identifier);

        void ChangeMedia(long mediaId, long mediaGroupId, string newName, bool isFavorite, int order);

        void RenameMedia(long mediaId, long mediaGroupId, string newName);

        void DeleteMedia(long mediaId, long mediaGroupId);

        /// <summary>
        /// Returns the id of the new copy.
        /// </summary>
        long CloneMedia(long mediaId, long mediaGroupId, string newMediaName, string newMediaTypeBidi, bool isFavorite, int order);

        long CloneMediaByTemplate(long printerId, string mediaTypeParameter, string mediaSubtypeParameter, string newMediaName, bool isFavorite);

        void MergeMedia(string newMediaFilePath, long mediaGroupId);

        /// <summary>
        /// Returns false when no download is started; otherwise the file arrives through the
        /// transfer with customId.
        /// </summary>
        bool RequestIccDownload(Guid clientId, Guid? customId, long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier);

        event EventHandler<EventArgs> MediaInfosChanged;
    }
}
