using System;
using System.Collections.Generic;
using System.Linq;
using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Client.Common
{
    /// <summary>
    /// Implements a file job handler with LantavoMultiFileJobHandler as base, but with fixed settings for a printed to Host Printer.
    /// </summary>
    public class LantavoMultiFileJobHandlerForHostPrinter : LantavoMultiFileJobHandler
    {
        /// <summary>
        /// The targetController
        /// </summary>
        private readonly ILantavoTargetController _targetController;

        /// <summary>
        /// The mediaInfoSubsetProvider
        /// </summary>
        private readonly ILantavoMediaInfoSubsetProvider _mediaInfoSubsetProvider;

        /// <summary>
        /// Gets or sets the name of the job.
        /// </summary>
        /// <value>The name of the job.</value>
        public string JobName { get; set; }

        /// <summary>
        /// Gets or sets the id of the medium.
        /// </summary>
        /// <value>The medium identifier.</value>
        public long MediaId { get; set; }
        /// <summary>
        /// Gets or sets the media type parameter.
        /// </summary>
        /// <value>The media type parameter.</value>
        public string MediaTypeParameter { get; set; }
        /// <summary>
        /// Gets or sets the media sub type parameter.
        /// </summary>
        /// <value>The media sub type parameter.</value>
        public string MediaSubTypeParameter { get; set; }

        /// <summary>
        /// Printmode tags will be tested in the given order until one tag is found.
        /// </summary>
        /// <value>The print mode tag identifiers.</value>
        public List<int> PrintModeTags { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoMultiFileJobHandlerForHostPrinter"/> class.
        /// </summary>
        /// <param name="targetController">The target controller.</param>
        /// <param name="jobItemsController">The job items controller.</param>
        /// <param name="authenticationProvider">The provider with signature of last user login.</param>
        /// <param name="mediaInfoSubsetProvider">Provider for media info subsets.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="targetController" /> is <see langword="null"/>.</exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="mediaInfoSubsetProvider" /> is <see langword="null" />.</exception>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoMultiFileJobHandlerForHostPrinter(ILantavoTargetController targetController, ILantavoJobItemsController jobItemsController, ILantavoAuthenticationProvider authenticationProvider, ILantavoMediaInfoSubsetProvider mediaInfoSubsetProvider)
            : base(jobItemsController, authenticationProvider)
        {
            if (targetController == null)
            {
                throw new ArgumentNullException("targetController");
            }
            if (mediaInfoSubsetProvider == null)
            {
                throw new ArgumentNullException("mediaInfoSubsetProvider");
            }

            _targetController = targetController;
            _mediaInfoSubsetProvider = mediaInfoSubsetProvider;
            // Uploaded files are kept after upload for this handler; the base class decides what
            // the flag changes.
            DeleteFileAfterUpload = false;
        }

        /// <summary>
        /// Applies the jobItem settings.
        /// </summary>
        /// <param name="jobItem">The job item.</param>
        /// <exception cref="ArgumentNullException"><paramref name="jobItem"/> is <see langword="null" />.</exception>
        [LantavoTraceEntryExit]
        protected override void ApplySettings(LantavoJobItem jobItem)
        {
            if (jobItem == null)
            {
                throw new ArgumentNullException("jobItem");
            }

            jobItem.JobTitle = JobName;
            // SubmissionMode is a handler-wide setting, so it is reassigned here for every job
            // item and overrides any value set earlier on this handler.
            SubmissionMode = LantavoSubmissionMode.Immediately;
            jobItem.SecurePrintingMode = LantavoSecurePrintingMode.None;
        }

        /// <summary>
        /// Applies the unitary job properties of passed jobFile.
        /// </summary>
        /// <param name="jobFile">The job file.</param>
        /// <exception cref="ArgumentNullException"><paramref name="jobFile"/> is <see langword="null" />.</exception>
        [LantavoTraceEntryExit]
        protected override void ApplySettings(LantavoJobFile jobFile)
        {
            if (jobFile == null)
            {
                throw new ArgumentNullException("jobFile");
            }
            
            // A missing host printer is only traced and not treated as an error: the file still
            // gets a null target, and media and print mode lookup is skipped further down.
            var printer = _targetController.HostPrinter;
            if (printer == null)
            {
                LantavoTracer.TraceWarning("No printer installed.");
            }

            // An empty page list is only traced; the settings below are still applied.
            if (!jobFile.JobPages.Any())
            {
                LantavoTracer.TraceWarning("Size detection returned no pages.");
            }

            jobFile.UnitaryTarget = printer;

            // Only the first page's details decide colour mode and colour space for the whole
            // file, so pages after it with other values are not looked at.
            var pageDetail = jobFile.FileDetail?.PageDetails?.FirstOrDefault();
            if (pageDetail != null)
            {
                // Only full colour is copied over; any other mode leaves the file's colour mode at
                // its existing value.
                if (pageDetail.ColorMode == LantavoColorMode.FullColor)
                {
                    jobFile.UnitaryPrintQualitySetting.ColorMode = pageDetail.ColorMode;
                }
                else
                {
                    LantavoTracer.TraceWarning("Unexpected color mode found: {0}.", pageDetail.ColorMode);
                }

                var first = pageDetail.ColorSpaceInfos?.FirstOrDefault();
                if (first != null)
                {
                    // Grey and RGB content, with or without alpha, is managed as sRGB, and CMYK
                    // content as FOGRA/SWOP ISO 12647; other spaces keep the existing colour
                    // management setting.
                    switch (first.ColorSpace)
                    {
                        case LantavoColorSpace.Grayscale:
                        case LantavoColorSpace.Rgb:
                        case LantavoColorSpace.Rgba:
                            jobFile.UnitaryPrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Srgb;
                            break;

                        case LantavoColorSpace.Cmyk:
                        case LantavoColorSpace.Cmyka:
                            jobFile.UnitaryPrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.FograSwopIso12647v2;
                            break;

                        default:
                            LantavoTracer.TraceWarning("Unsupported color space info found: {0}.", first.ColorSpace);
                            break;
                    }
                }
                else
                {
                    LantavoTracer.TraceWarning("No color space info found.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning("No page details found.");
            }
            
            //mediaID has to be set
            var mediaInfoSubsets = printer != null ? _mediaInfoSubsetProvider?.GetMediaInfoSubsetsForTarget(printer.Id) : null;
            // The first subset whose media id equals MediaId wins; if there are duplicates, the
            // later ones are ignored.
            var mediaInfoSubset = mediaInfoSubsets?.FirstOrDefault(x => x.Identifier.MediaId == MediaId);

            if (mediaInfoSubset != null)
            {
                jobFile.UnitaryMediaInfoSubset = mediaInfoSubset;

                LantavoPrintModeSubset lastfound = null;

                // PrintModeTags is a priority list: the first tag that has a matching subset wins.
                // If PrintModeTags is null this throws, and if it is empty no print mode gets set.
                foreach (var tagId in PrintModeTags)
                {
                    // Subsets whose tag type is None never match, even when their tag id is
                    // equal.
                    lastfound = mediaInfoSubset.PrintModeSubsets.FirstOrDefault(x => x.Identifier.TagId == tagId && x.Identifier.TagType != LantavoTagType.None);
                    if (lastfound != null)
                    {
                        break;
                    }
                }

                if (lastfound != null)
                {
                    jobFile.UnitaryPrintModeSubset = lastfound;
                }
                else
                {
                    LantavoTracer.TraceWarning("Printmode not found.");
                }
            }
            else
            {
                LantavoTracer.TraceWarning("Medium not found.");
            }

            // A factor of 1 with ByFactor prints at the original size.
            jobFile.UnitaryScalingSetting.ScaleBy = LantavoScaleBy.ByFactor;
            jobFile.UnitaryScalingSetting.Factor = 1;

            // Placement, scaling and inked-area values are set on every call, even when printer,
            // medium or print mode were not found.
            jobFile.UnitaryPlacementSetting.PlacementMode = LantavoPlacementMode.Matrix;
            jobFile.UnitaryPlacementSetting.AnchorRoll = LantavoAnchorRoll.CenterCenter;
            jobFile.UnitaryPlacementSetting.DoCropOnPrinterMargins = false;

            jobFile.UnitaryIsInkedArea = false;
        }

        protected override void AdjustSettings(LantavoJobItem jobItem)
        {
        }
    }
}
