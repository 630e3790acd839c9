/*
 * Records one ICC profile request: a target id, media and print-mode ids copied from the given
 * identifier objects, and the profile path once it is known. IsFitting matches an entry against a
 * lookup key using all six ids. GenerateDownloadPath builds a file name from the same six ids, so
 * entries that fit the same key get the same name.
 */
using System;
using System.Globalization;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient
{
    /// <summary>
    ///   Holds attributes about media icc profile.
    /// </summary>
    public class LantavoMediaIccCacheEntry : LantavoMediaPrintModeIdentifier
    {
        /// <summary>
        /// iccPath is stored as given; the manager passes string.Empty for pending requests.
        /// </summary>
        public LantavoMediaIccCacheEntry(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier, string iccPath)
        {
            if (mediaIdentifier == null) throw new ArgumentNullException("mediaIdentifier");
            if (printModeIdentifier == null) throw new ArgumentNullException("printModeIdentifier");

            this.TargetId = targetId;
            this.MediaGroupId = mediaIdentifier.MediaGroupId;
            this.MediaId = mediaIdentifier.MediaId;
            this.MediaVersionId = mediaIdentifier.MediaVersionId;
            this.PrintModeId = printModeIdentifier.PrintModeId;
            this.PrintModeVersionId = printModeIdentifier.PrintModeVersionId;

            this.IccFile = iccPath;
        }

		/// <summary>
		/// Null identifiers yield false instead of throwing, so such a lookup matches no entry.
		/// IccFile is not compared.
		/// </summary>
		public bool IsFitting(long targetId, LantavoMediaIdentifier mediaIdentifier, LantavoPrintModeIdentifier printModeIdentifier)
		{
			if ((mediaIdentifier == null) || (printModeIdentifier == null))
				return false;

			return this.TargetId == targetId &&
				   this.MediaGroupId == mediaIdentifier.MediaGroupId &&
				   this.MediaId == mediaIdentifier.MediaId &&
				   this.MediaVersionId == mediaIdentifier.MediaVersionId &&
				   this.PrintModeId == printModeIdentifier.PrintModeId &&
				   this.PrintModeVersionId == printModeIdentifier.PrintModeVersionId;
		}

        /// <summary>
        /// Gets or sets the icc file.
        /// </summary>
        /// <value>
        /// The icc file.
        /// </value>
        public string IccFile { get; set; }

		public string GenerateDownloadPath()
		{
			// For example, TargetId 12, MediaGroupId 1, MediaId 40, MediaVersionId 2, PrintModeId
			// 5 and PrintModeVersionId 0 give "T12 MG1 M40 MV2 P5 PV0.icc". InvariantCulture keeps
			// the number formatting independent of the current culture.
			return string.Format(CultureInfo.InvariantCulture,
				"T{0} MG{1} M{2} MV{3} P{4} PV{5}.icc", TargetId, MediaGroupId, MediaId, MediaVersionId, PrintModeId, PrintModeVersionId);
		}

		/// <summary>
		/// Set only in the constructor.
		/// </summary>
		public long TargetId { get; private set; }
    }
}
