/*
 * Resolves the media and print mode that a job area will actually use and writes them into its
 * UsedMediaIdentifier and UsedPrintModeIdentifier. If the media is given by a system or user tag,
 * the method picks the media subsets that carry that tag and also offer the requested print mode.
 * It prefers a loaded medium and falls back to the first match, and it throws when nothing
 * matches. Otherwise it copies the explicit identifiers. If the print mode id is -1 there, it
 * looks the print mode up by tag in the subset of the same media.
 */
using De.DorraRo;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;

namespace De.Lantavo.Server.Logic
{

    /// <summary>
    /// Default cluster job targeting
    /// </summary>
    public class LantavoDefaultClusterJobTargeting : ILantavoClusterJobTargeting
    {
        #region Constructor

        public LantavoDefaultClusterJobTargeting()
        {

        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to resolve the media and print mode identifiers of a job area into the used media and print mode identifiers
        /// </summary>
        /// <seealso cref="LantavoJobArea.MediaIdentifier"/>
        /// <seealso cref="LantavoJobArea.PrintModeIdentifier"/>
        /// <param name="jobArea">Object of interest.</param>
        /// <param name="mediaInfoSubsets">Available media to choose from.</param>
        public void ResolveMediaAndPrintModeIdentifier(LantavoJobArea jobArea, IEnumerable<LantavoMediaInfoSubset> mediaInfoSubsets)
        {
            if (jobArea == null) throw new ArgumentNullException("jobArea");
            if (mediaInfoSubsets == null) throw new ArgumentNullException("mediaInfoSubsets");

            // onyl resolve if some identifier was set
            if (jobArea.MediaIdentifier.TagType != LantavoTagType.None)
            {
                // try to find out media for system tag
                LantavoMediaInfoSubset realMediaSubset = null;
                // Starts empty, so any tag type other than SystemTag or UserTag matches nothing
                // and ends in the InvalidOperationException below.
                var matchingMedia = new List<LantavoMediaInfoSubset>();

                switch (jobArea.MediaIdentifier.TagType)
                {
                    case LantavoTagType.SystemTag:
                        // A subset qualifies only if its system tag list holds the tag id, its
                        // MediaId is not negative, and one of its print mode subsets has the same
                        // tag id and tag type as the job's print mode identifier.
                        matchingMedia = mediaInfoSubsets.Where(x => x.SystemTagIds.Contains((int)jobArea.MediaIdentifier.TagId) && x.Identifier.MediaId > -1
                                                                &&
                                                                x.PrintModeSubsets.Any(
                                                                    y =>
                                                                    y.Identifier.TagId ==
                                                                    jobArea.PrintModeIdentifier.TagId &&
                                                                    y.Identifier.TagType ==
                                                                    jobArea.PrintModeIdentifier.TagType)).ToList();
                        break;
                    case LantavoTagType.UserTag:
                        // Same filter as the system tag case, but the tag id is looked up in the
                        // subset's user tag list.
                        matchingMedia = mediaInfoSubsets.Where(x => x.UserTagIds.Contains((int)jobArea.MediaIdentifier.TagId) && x.Identifier.MediaId > -1
                                                                &&
                                                                x.PrintModeSubsets.Any(
                                                                    y =>
                                                                    y.Identifier.TagId ==
                                                                    jobArea.PrintModeIdentifier.TagId &&
                                                                    y.Identifier.TagType ==
                                                                    jobArea.PrintModeIdentifier.TagType)).ToList();
                        break;
                }
                // Example: if subsets A (not loaded) and B (loaded) both qualify, B is taken; if
                // neither is loaded, A wins because it comes first in mediaInfoSubsets.
                realMediaSubset = matchingMedia.FirstOrDefault(x => x.IsLoaded);
                if (realMediaSubset == null)
                {
                    // No real media loaded, but we can return an alternate media as fallback
                    realMediaSubset = matchingMedia.FirstOrDefault();
                }

                if (realMediaSubset != null)
                {
                    // The media version is not copied on this path; only group, media id and
                    // colorant type are taken from the chosen subset.
                    jobArea.UsedMediaIdentifier.MediaGroupId = realMediaSubset.Identifier.MediaGroupId;
                    jobArea.UsedMediaIdentifier.MediaId = realMediaSubset.Identifier.MediaId;
                    jobArea.UsedMediaIdentifier.ColorantType = realMediaSubset.Identifier.ColorantType;
                    // The filter above guarantees at least one matching print mode, so Single
                    // throws only if the chosen subset holds two print modes with the same tag id
                    // and type.
                    var printModeIdentifier = realMediaSubset.PrintModeSubsets.Single(x => x.Identifier.TagId == jobArea.PrintModeIdentifier.TagId && 
                                              x.Identifier.TagType == jobArea.PrintModeIdentifier.TagType).Identifier;
                    jobArea.UsedPrintModeIdentifier.PrintModeId = printModeIdentifier.PrintModeId;
                    jobArea.UsedPrintModeIdentifier.PrintModeVersionId = printModeIdentifier.PrintModeVersionId;
                    return;
                }
                
                // Reached when no subset passed the filter, including the case of an empty
                // mediaInfoSubsets.
                LantavoTracer.TraceError("No real medium found.");
                throw new InvalidOperationException("Can't identify a real media for processing");
            }
            // Untagged path: the explicit media and print mode ids are used unchanged.
            jobArea.UsedMediaIdentifier.MediaGroupId = jobArea.MediaIdentifier.MediaGroupId;
            jobArea.UsedMediaIdentifier.MediaId = jobArea.MediaIdentifier.MediaId;
            jobArea.UsedMediaIdentifier.MediaVersionId = jobArea.MediaIdentifier.MediaVersionId;
            jobArea.UsedMediaIdentifier.ColorantType = jobArea.MediaIdentifier.ColorantType;
            jobArea.UsedPrintModeIdentifier.PrintModeId = jobArea.PrintModeIdentifier.PrintModeId;
            jobArea.UsedPrintModeIdentifier.PrintModeVersionId = jobArea.PrintModeIdentifier.PrintModeVersionId;

            // Print mode might not be set, but only TagInfo. --> copy from fitting mediaInfoSubset for UsedPrintModeIdentifier
            if (jobArea.PrintModeIdentifier.PrintModeId == -1)
            {
                // The media is matched against the Used identifier just filled in, and the print
                // mode is picked by tag inside that media; Single throws unless exactly one print
                // mode of it carries the tag.
                var printModeIdentifier =
                    mediaInfoSubsets.FirstOrDefault(x => x.Identifier.IsSameMedia(jobArea.UsedMediaIdentifier)).PrintModeSubsets
                        .Single(
                            x => x.Identifier.TagId == jobArea.PrintModeIdentifier.TagId &&
                                 x.Identifier.TagType == jobArea.PrintModeIdentifier.TagType)
                        .Identifier;
                jobArea.UsedPrintModeIdentifier.PrintModeId = printModeIdentifier.PrintModeId;
                jobArea.UsedPrintModeIdentifier.PrintModeVersionId = printModeIdentifier.PrintModeVersionId;
            }
        }


        #endregion
    }
}
