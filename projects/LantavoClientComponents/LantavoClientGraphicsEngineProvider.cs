/*
 * Runs graphics engine jobs for the client: preview bitmaps, tiled previews and file size/page
 * detection, all queued as command parameters on a shared command manager. Preview requests keep
 * their completion callback in a concurrent catalog keyed by the custom id. The command manager's
 * finished, error and canceled events look that id up again to invoke the callback once. Detection
 * requests keep a detection card keyed by interaction id, which the engine's per-file and per-page
 * callbacks use to enrich results and raise this class's events. Initialize must succeed before
 * any queuing or cancel method is used, and StopGraphicsEngine resets that requirement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;

using De.Lantavo.Client.Common.Controllers;
using De.DorraRo;
using De.DalnoVel;
using De.DorraRo.FileSystem;
using De.DorraRo.Model;
using De.Lantavo.GraphicsEngine;
using Ninject;

namespace De.Lantavo.Client.Common
    {
    /// <summary>
    /// Encapsultates graphics engine
    /// </summary>
    public class LantavoClientGraphicsEngineProvider : ILantavoGraphicsEngineProvider
        {
        #region constants and consts

        /// <summary>
        /// Folder name under the client data directory; the constructor combines the two into the
        /// shared engine folder path.
        /// </summary>
        private const string _graphicsEngineSubFolderName = "GraphicsEngine";

        private readonly ILantavoFilterChainManager _filterChainManager;
        private readonly ILantavoGraphicsCoreCommandManager _graphicsCoreCommandManager;
        private readonly ILantavoClientSettingController<IZendaZaSetting> _clientSettingController;
        private readonly ILantavoSettingController _settingController;
        private readonly ILantavoFileSystemFactory _fileSystemFactory;
        private readonly ILantavoColorProfileProvider _colorProfileProvider;
        private readonly ILantavoProviders _providers;

        /// <summary>
        /// Display ICC profile file name read once at construction from the screen device context,
        /// or the built-in sRGB profile name when none could be read; every tile preview copies it
        /// into its ICC container.
        /// </summary>
        private readonly string _icmDisplayProfileName;

        /// <summary>
        /// Pending size detections keyed by interaction id. A card is added when detection is
        /// queued and removed when the command finishes, fails or is canceled. Engine callbacks
        /// that arrive in between read it to fill in file data.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, LantavoClientGraphicsEngineProviderDetectionCard> _detectionCardCatalog = new ConcurrentDictionary<Guid, LantavoClientGraphicsEngineProviderDetectionCard>();
        /// <summary>
        /// Preview callbacks keyed by custom id. Presence in this catalog means the preview is
        /// still wanted: the progress handler interrupts any preview whose id is missing, and
        /// completion handlers remove the entry before invoking it, so a callback runs at most
        /// once.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, Action<Boolean>> _previewCallbackCatalog = new ConcurrentDictionary<Guid, Action<Boolean>>();

        #endregion

        #region construction and destruction

        /// <summary>
        /// Standard constructor
        /// </summary>
        /// <param name="graphicsCoreCommandManager">Singelton instance of Graphics engine</param>
        /// <param name="fileSystemFactory">The file system factory</param>
        /// <param name="clientSettingController">The controller for client settings</param>
        /// <param name="settingController">The controller for client and server settings</param>
        /// <param name="colorProfileProvider">The color profile provider</param>
        /// <param name="providers">The providers</param>
        /// <param name="filterChainManager">The filter chain manager</param>
        [Inject, LantavoTraceEntryExit]
        public LantavoClientGraphicsEngineProvider(
            ILantavoGraphicsCoreCommandManager graphicsCoreCommandManager,
            ILantavoFileSystemFactory fileSystemFactory,
            ILantavoClientSettingController<IZendaZaSetting> clientSettingController,
            ILantavoSettingController settingController,
            ILantavoColorProfileProvider colorProfileProvider,
            ILantavoProviders providers,
            ILantavoFilterChainManager filterChainManager)
            {
            #region assertions

            if (graphicsCoreCommandManager == null)
                throw new ArgumentNullException("graphicsCoreCommandManager");

            if (clientSettingController == null)
                throw new ArgumentNullException("clientSettingController");

            if (fileSystemFactory == null)
                throw new ArgumentNullException("fileSystemFactory");

            if (settingController == null)
                throw new ArgumentNullException("settingController");

            if (providers == null)
                throw new ArgumentNullException("providers");

            if (filterChainManager == null)
                throw new ArgumentNullException("filterChainManager");

            #endregion

            // Only colorProfileProvider is stored without a null check; the rest were verified
            // above.
            _settingController = settingController;
            _clientSettingController = clientSettingController;
            _fileSystemFactory = fileSystemFactory;
            _colorProfileProvider = colorProfileProvider;
            _providers = providers;
            _filterChainManager = filterChainManager;
            _graphicsCoreCommandManager = graphicsCoreCommandManager;

            // The engine folder is a static shared setting and must be set before the engine
            // controller erases it or downloads into it and before the command manager starts,
            // since EraseGraphicsEngine, EraseGraphicsEngineVersion and the version lookup all
            // read it back.
            BelriVoFactory.GraphicsEngineFolder = Path.Combine(LantavoClientSetting.DataDirectoryPath, _graphicsEngineSubFolderName);
            // The folder is traced so the path used for engine erase and version lookup appears in
            // the log.
            LantavoTracer.TraceInfo("Graphics Engine folder was set to {0}.", BelriVoFactory.GraphicsEngineFolder);

            // Falls back to the sRGB profile name when GetIcmDisplayProfileName returns null,
            // which happens when no screen DC is available, both profile calls fail or an
            // exception is caught.
            _icmDisplayProfileName = GetIcmDisplayProfileName() ?? "sRGB_IEC61966-2-1_noBPC.icc";

            // Handlers are attached here, before Initialize, so every command queued through this
            // instance routes its outcome back through these three handlers.
            _graphicsCoreCommandManager.ExecutingCommandFinished += GraphicsCoreCommandManager_ExecutingCommandFinished;
            _graphicsCoreCommandManager.ExecutingCommandError += GraphicsCoreCommandManager_ExecutingCommandError;
            _graphicsCoreCommandManager.ExecutingCommandCanceled += GraphicsCoreCommandManager_ExecutingCommandCanceled;
            }

        #endregion

        #region properties

        /// <summary>
        /// Set only by a successful Initialize and cleared by StopGraphicsEngine; all queue and
        /// cancel methods throw InvalidOperationException while it is false.
        /// </summary>
        private Boolean _initialized = false;
        /// <summary>
        /// Shows if the singleton was already initialized.
        /// </summary>
        public Boolean Initialized
            {
            get { return _initialized; }
            }

        /// <summary>
        /// The graphics engine version
        /// </summary>
        public String GraphicsEngineVersion
            {
            get
                {
                // Reads and deserializes the version file on every access; it yields an empty
                // string when the file is missing or cannot be deserialized.
                return GetGraphicsEngineVersion();
                }
            }
        #endregion

        #region methods

        /// <summary>
        /// Starts some "magic" that will make the GraphicsEngine to load completely. 
        /// If we always call this method on startup, the create preview command will be faster, 
        /// because loading of the engine is much slower than doing a thumbnail creation.
        /// !!! Important Info !!!:the initialisation of the engine(either normal preview or size detect)
        /// works best if you send the client's filename without it's .trg extension.
        /// </summary>
        [LantavoTraceEntryExit]
        public void Initialize()
            {
            // A second call after success is rejected, but after a failed attempt or
            // StopGraphicsEngine the flag is false again, so Initialize may be repeated.
            if (Initialized)
                {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonAlreadyInitialized, GetType().FullName));
                }

            // All engine start parameters come from the client setting at the moment of this call;
            // later setting changes take effect only after a stop and a new Initialize.
            IZendaZaSetting graphicsEngineClientSetting = _clientSettingController.ClientSetting;

            // Only InvalidOperationException from the command manager is swallowed, leaving
            // _initialized false so later requests are refused; any other exception propagates to
            // the caller.
            try
                {
                _graphicsCoreCommandManager.Initialize(
                    graphicsEngineClientSetting.NumberOfGffThreads,
                    graphicsEngineClientSetting.GffKillIdleGraphicsEngines,
                    graphicsEngineClientSetting.GraphicsEngineDataPath,
                    graphicsEngineClientSetting.GraphicsEngineDebugPath,
                    graphicsEngineClientSetting.GffVerboseMode,
                    graphicsEngineClientSetting.MaximumTextRenderSize,
                    graphicsEngineClientSetting.UseCheckGamutEx);

                _initialized = true;
                }
            catch (InvalidOperationException)
                {
                LantavoTracer.TraceInfo("  -> failed.");
                }
            }

        /// <summary>
        /// Creates a new bitmap for a file detail and specified custom id
        /// </summary>
        /// <param name="customId">The interaction id</param>
        /// <param name="fileDetail">The file detail</param>
        /// <param name="pageIndex">The page index</param>
        /// <param name="previewPath">The preview image path</param>
        /// <param name="standardPreviewSize">One of the preset sizes for preview creation</param>
        /// <param name="previewCallback">The callback that is called when engine is finished</param>
        /// <remarks>When this method returns, the task has not yet completed. The callback is passed a boolean value indicating whether the method succeeded (true) or not (false).</remarks>
        [LantavoTraceEntryExit]
        public void CreatePreview(
            Guid customId,
            LantavoFileDetail fileDetail,
            Int32 pageIndex,
            String previewPath,
            LantavoStandardPreviewSize standardPreviewSize,
            Action<Boolean> previewCallback)
            {
            #region assertions

            if (fileDetail == null)
                {
                throw new ArgumentNullException("fileDetail");
                }
            if (previewCallback == null)
                {
                throw new ArgumentNullException("previewCallback");
                }
            if (String.IsNullOrEmpty(previewPath))
                {
                throw new ArgumentException("Empty path", "previewPath");
                }

            if (!Initialized)
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));

            #endregion

            // The callback is registered before the page check. TryAdd keeps the first callback
            // when the same customId is already pending, so a duplicate id reuses the earlier
            // callback.
            _previewCallbackCatalog.TryAdd(customId, previewCallback);

            // ElementAtOrDefault returns null for a negative or too-large index, which ends the
            // request with an error trace instead of queuing a command.
            var pageDetail = fileDetail.PageDetails.ElementAtOrDefault(pageIndex);
            if (pageDetail == null)
                {
                LantavoTracer.TraceError("Requesting preview of page {0}, but no such page in file {1}", pageIndex, fileDetail.OriginalFileName);
                return;
                }


            // Maps the preset to a fixed pixel box: Small 128x96, Medium 400x300, Large 1024x768.
            var defaultPixelSize = DefaultPixelSize(standardPreviewSize);

            // Raster pages keep their own resolution. Other pages take the larger of the dpi
            // needed to fit the page width into the box width and its height into the box height,
            // never below 72. For example, if width needs 50 dpi and height 60 dpi, 60 is used; if
            // both were under 72, 72 would be used.
            var previewResolution = pageDetail is LantavoRasterPageDetail rasterPageDetail
                                        ? rasterPageDetail.Resolution
                                        : new LantavoResolution(Math.Max(
                                                                Math.Max(pageDetail.Size.Width.FromMillimeterToDpi(defaultPixelSize.Width),
                                                                         pageDetail.Size.Height.FromMillimeterToDpi(defaultPixelSize.Height)),
                                                                72));


            // A downloaded copy takes precedence; the original file name is used only when no
            // download path is set or it is whitespace.
            String inputFile = String.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath;

            // The whole page is requested as the area in millimeters, and customId becomes the
            // command tag that the event handlers and the progress handler cast back to a Guid.
            var engineParameter = new LantavoGffCommandParameterPreview(
                LantavoGffCommandPriority.NormalPriority,
                inputFile,
                fileDetail.FileType,
                fileDetail.ImageDataFormat,
                pageIndex,
                new LantavoMillimeterRectangle(0d, 0d, pageDetail.Size.Width, pageDetail.Size.Height),
                customId,
                defaultPixelSize.Width,
                defaultPixelSize.Height,
                previewPath,
                previewResolution,
                GraphicsCoreInstance_Progress);

            LantavoTracer.TraceInfo("Enqueuing preview generation for file '{1}'. [ID '{0}']", customId, engineParameter.InputFile);
            // Queuing returns at once; the result arrives through ExecutingCommandFinished,
            // ExecutingCommandError or ExecutingCommandCanceled, which call the stored callback
            // with true or false.
            _graphicsCoreCommandManager.AddCommandFromParameter(engineParameter);
            }

        /// <summary>
        /// Creates tile-based preview data for a file detail and specified custom id.
        /// </summary>
        /// <param name="customId">The interaction id</param>
        /// <param name="fileDetail">The file detail</param>
        /// <param name="pageIndex">The page index</param>
        /// <param name="tiles">The tiles</param>
        /// <param name="previewSizeWithAoiAndScaling">The size information including the area of intrest and zooming</param>
        /// <param name="filterContainer">The container holding all necessary filters</param>
        /// <param name="previewCallback">The callback that is called when engine is finished</param>
        /// <remarks>When this method returns, the task has not yet completed. The callback is passed a boolean value indicating whether the method succeeded (true) or not (false).</remarks>
        [LantavoTraceEntryExit]
        public void CreateTilePreview(
            Guid customId,
            LantavoFileDetail fileDetail,
            Int32 pageIndex,
            IEnumerable<LantavoGffPreviewTile> tiles,
            LantavoPixelSizeWithScaling previewSizeWithAoiAndScaling,
            LantavoTilePreviewFilterContainer filterContainer,
            Action<Boolean> previewCallback)
            {
            #region assertions

            if (fileDetail == null)
                {
                throw new ArgumentNullException("fileDetail");
                }
            if (previewCallback == null)
                {
                throw new ArgumentNullException("previewCallback");
                }
            if (tiles == null)
                {
                throw new ArgumentNullException("tiles");
                }
            if (previewSizeWithAoiAndScaling == null)
                {
                throw new ArgumentNullException("previewSizeWithAoiAndScaling");
                }
            if (filterContainer == null)
                {
                throw new ArgumentNullException("filterContainer");
                }
            if (!Initialized)
                {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
                }
            // A zero or negative target size is rejected before anything is registered, so no
            // callback is left in the catalog for it.
            if (previewSizeWithAoiAndScaling.TargetSize.Width <= 0 || previewSizeWithAoiAndScaling.TargetSize.Height <= 0)
                {
                LantavoTracer.TraceWarning("Requesting preview with invalid target size.");
                throw new InvalidOperationException("The target size is invalid.");
                }

            #endregion

            // Same source choice as in CreatePreview: the download path if present, else the
            // original file name.
            String inputFile = String.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath;

            // Registered before the page lookup, as in CreatePreview; with a duplicate customId
            // the first registered callback stays.
            _previewCallbackCatalog.TryAdd(customId, previewCallback);

            var pageDetail = fileDetail.PageDetails.ElementAtOrDefault(pageIndex);
            if (pageDetail == null)
                {
                LantavoTracer.TraceError("Requesting preview of page {0}, but no such page in file {1}", pageIndex, inputFile);
                return;
                }

            // Resolution is computed per axis so the page's millimeter size maps onto the target
            // pixel size in each direction independently.
            double resolutionWidth = pageDetail.Size.Width.FromMillimeterToDpi(previewSizeWithAoiAndScaling.TargetSize.Width);
            double resolutionHeight = pageDetail.Size.Height.FromMillimeterToDpi(previewSizeWithAoiAndScaling.TargetSize.Height);
            // Vector pages other than HPGL are rendered at twice the resolution when the original
            // size exceeds the target size and the upscale/downscale mode is on. The same
            // condition doubles the tile rectangles below, so both must change together.
            if (!(pageDetail is LantavoHpglPageDetail) &&
                LantavoPreviewSetting.EnableUpscaleDownscalePreviewMode &&
                fileDetail.IsVector &&
                previewSizeWithAoiAndScaling.OriginalSizeToTargetSizeRatio > 1)
                {
                // the target size is the original size, so the target resolution has to be doubled in order to have the scaling take effect
                resolutionWidth *= 2;
                resolutionHeight *= 2;
                }
            // Carries separate horizontal and vertical resolutions, unlike CreatePreview's single
            // square value.
            var previewResolution = new LantavoResolution(resolutionWidth, resolutionHeight);

            // The resolution hint is the size of the raster page
            // => what is the orginal resolution of the file. Used to remove unexisting detail
            var previewResolutionHint = pageDetail is LantavoRasterPageDetail rasterPageDetail
                                            ? rasterPageDetail.Resolution
                                            : previewResolution;

            // trigger adaptive calculation only for full size preview
            if (filterContainer.ScanQualitySetting != null && filterContainer.JobFile != null && filterContainer.ScanQualitySetting.NeedAdaptiveCalculation(filterContainer.ColorMode))
                {
                // Looks up the job page by page index; jobArea becomes null when no page matches
                // or the page has no areas, and it is still passed to the calculation.
                var jobPage = filterContainer.JobFile.JobPages.FirstOrDefault(x => x.PageIndex == pageIndex);
                var jobArea = jobPage?.JobAreas.FirstOrDefault();

                // The calculation runs asynchronously; its result is applied to the job file's
                // scan setting on the dispatcher at normal priority, so it lands after this method
                // has returned and the preview is already queued.
                _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(jobArea, (histogram, area) =>
                    {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(
                        histogram,
                        area.JobPage.JobFile.ScanSetting,
                        filterContainer.ColorMode));
                    });
                }

            // Second, independent adaptive pass for the print quality setting; both may be queued
            // for the same preview when scan and print settings each need it.
            if (filterContainer.PrintQualitySetting != null && filterContainer.JobFile != null && filterContainer.PrintQualitySetting.NeedAdaptiveCalculation(filterContainer.ColorMode))
                {
                var jobPage = filterContainer.JobFile.JobPages.FirstOrDefault(x => x.PageIndex == pageIndex);
                var jobArea = jobPage?.JobAreas.FirstOrDefault();

                _filterChainManager.EnqueueAdaptiveBlackWhitePointCalculation(jobArea, (histogram, area) =>
                    {
                    LantavoDispatcherHelper.RunNormalPriorityAsync(() => LantavoFilterChainManager.ApplyAdaptiveBlackWhitePoint(
                        histogram,
                        area.PrintQualitySetting,
                        filterContainer.ColorMode));
                    });
                }

            // Grey compensation, darkest black search and keep-black stay off for previews; ICC
            // processing is enabled only in color mode.
            var iccContainer = new LantavoIccContainer
                                   {
                                       CompensateGrey = false,
                                       FindDarkestBlack = false,
                                       KeepBlack = false,
                                       UseIcc = (filterContainer.ColorMode == LantavoColorMode.Color)
                                   };

            // Profile values come from the print quality ICC setting only in color mode and only
            // when that setting exists, each time with a new temporary file name.
            if (iccContainer.UseIcc)
                {
                if (filterContainer?.PrintQualitySetting?.IccSetting != null)
                    {
                    iccContainer.SetValuesFrom(filterContainer.PrintQualitySetting.IccSetting, _colorProfileProvider, LantavoNewTools.GetTempFileName());
                    iccContainer.ColorSpace = filterContainer.PrintQualitySetting.ColorManagementColorSpace;
                    }
                }

            // These fields are set in every color mode, so soft proof, gamut warning and profile
            // names travel to the engine even when UseIcc is false.
            iccContainer.SoftProof = previewSizeWithAoiAndScaling.SoftProof;
            iccContainer.GamutWarning = previewSizeWithAoiAndScaling.GamutWarning;
            iccContainer.DisplayProfileName = _icmDisplayProfileName;
            iccContainer.ScannerIcc = filterContainer.ScannerIcc;
            iccContainer.CurrentPrinterIcc = previewSizeWithAoiAndScaling.CurrentPrinterIcc;
            iccContainer.FallbackOutputColorSpace = LantavoColorManagementColorSpace.RGB;
            // Preview output is always converted to this sRGB profile, independent of the display
            // profile stored above.
            iccContainer.OutputProfile = "sRGB_IEC61966-2-1_noBPC.icc";

            // The engine renders in CMYK only when the print color space is CMYK or CMYKBlack; any
            // other value, or a missing print setting, keeps RGB.
            var previewColorSpace = LantavoColorManagementColorSpace.RGB;

            if (filterContainer?.PrintQualitySetting?.ColorManagementColorSpace == LantavoColorManagementColorSpace.CMYK ||
                filterContainer?.PrintQualitySetting?.ColorManagementColorSpace == LantavoColorManagementColorSpace.CMYKBlack)
                {
                previewColorSpace = LantavoColorManagementColorSpace.CMYK;
                }

            // Full page size in pixels at the possibly doubled preview resolution; it bounds the
            // used rectangle and divides it into relative coordinates below.
            var fullPixelSize = pageDetail.Size.ToPixelSize(previewResolution);
            long pixelWidth = fullPixelSize.Width;
            long pixelHeight = fullPixelSize.Height;

            // Requested area of interest in relative page coordinates (0 to 1), compared below
            // with the area actually rendered to derive aoiOffset.
            var previewUseRelativeRectangle = previewSizeWithAoiAndScaling.RelativeAoiRectangle;
            LantavoPixelRectangle previewUsedAbsoluteRectangle;
            LantavoMillimeterRectangle previewUsedMillimeterRectangle;
            LantavoMillimeterSize aoiOffset;

            // stretch vector only
            if (pageDetail is LantavoHpglPageDetail || fileDetail.IsRaster)
                {
                // HPGL and raster pages render the whole page, so the used center is the page
                // center 0.5 and the offset is the requested AOI center minus 0.5, times the page
                // size in millimeters.
                previewUsedAbsoluteRectangle = new LantavoPixelRectangle(0, 0, pixelWidth, pixelHeight);
                previewUsedMillimeterRectangle = new LantavoMillimeterRectangle(0d, 0d, pageDetail.Size.Width, pageDetail.Size.Height);
                // For example, an AOI with left 0.25 and width 0.5 has center 0.5, giving a
                // horizontal offset of zero.
                aoiOffset = new LantavoMillimeterSize(pageDetail.Size.Width * (previewUseRelativeRectangle.Position.Left + (previewUseRelativeRectangle.Size.Width / 2) - 0.5d),
                                                  pageDetail.Size.Height * (previewUseRelativeRectangle.Position.Top + (previewUseRelativeRectangle.Size.Height / 2) - 0.5d));
                }
            else
                {
                // Starts inverted (left and top at the page's far edge, right and bottom at zero)
                // so the first tile's Min and Max replace every edge; with no tiles it stays
                // inverted and the used width becomes minus pixelWidth.
                var truncatingBounds = new
                    {
                    Left = pixelWidth,
                    Top = pixelHeight,
                    Right = 0L,
                    Bottom = 0L
                    };

                // Tiles passed in are scaled in place, and the same tiles sequence is handed to
                // the engine parameter afterwards.
                foreach (var tile in tiles)
                    {
                    // Doubles position and size to match the doubled resolution set earlier, and
                    // halves the tile's scaling so the engine downscales it back to the requested
                    // size.
                    if (LantavoPreviewSetting.EnableUpscaleDownscalePreviewMode &&
                        fileDetail.IsVector &&
                        previewSizeWithAoiAndScaling.OriginalSizeToTargetSizeRatio > 1)
                        {
                        // in case of DWFx / PDF / ... no size detection has been done, so the target size is the physical size of the paper. for better preview quality, the paper size should be doubled and downscaled (for anti aliasing) later
                        tile.Rectangle.Position.Left *= 2;
                        tile.Rectangle.Position.Top *= 2;
                        tile.Rectangle.Size.Width *= 2;
                        tile.Rectangle.Size.Height *= 2;
                        // => update in y + dimension
                        tile.UpdateScaling(tile.Scaling / 2);
                        }

                    // Anonymous type properties are read-only, so the whole value is rebuilt each
                    // iteration. For example, tiles at (0,0,512,512) and (512,0,512,512) give left
                    // 0, top 0, right 1024, bottom 512.
                    truncatingBounds = new
                        {
                        Left = Math.Min(truncatingBounds.Left, tile.Rectangle.Position.Left),
                        Top = Math.Min(truncatingBounds.Top, tile.Rectangle.Position.Top),
                        Right = Math.Max(truncatingBounds.Right, tile.Rectangle.Position.Left + tile.Rectangle.Size.Width),
                        Bottom = Math.Max(truncatingBounds.Bottom, tile.Rectangle.Position.Top + tile.Rectangle.Size.Height)
                        };
                    }

                // Right and bottom are clipped to the page pixel size. With a 1000x800 page, the
                // example bounds give a rectangle at (0,0) sized 1000x512.
                previewUsedAbsoluteRectangle = new LantavoPixelRectangle(
                    truncatingBounds.Left,
                    truncatingBounds.Top,
                    Math.Min(truncatingBounds.Right, pixelWidth) - truncatingBounds.Left,
                    Math.Min(truncatingBounds.Bottom, pixelHeight) - truncatingBounds.Top);

                // Converted with the resolution hint, which for raster pages is the file's own
                // resolution rather than the preview resolution.
                previewUsedMillimeterRectangle = previewUsedAbsoluteRectangle.ToMillimeterRectangle(previewResolutionHint);

                // Dividing by the full page pixel size gives the rendered area as fractions of the
                // page, in the same units as the requested AOI.
                var previewUsedRelativeRectangle = new LantavoRelativeRectangle(
                    (double)previewUsedAbsoluteRectangle.Position.Left / pixelWidth,
                    (double)previewUsedAbsoluteRectangle.Position.Top / pixelHeight,
                    (double)previewUsedAbsoluteRectangle.Size.Width / pixelWidth,
                    (double)previewUsedAbsoluteRectangle.Size.Height / pixelHeight);

                // Horizontal center of the rendered area; the next line holds the vertical center.
                double offsetOfChoiceCenter = previewUsedRelativeRectangle.Position.Left + (previewUsedRelativeRectangle.Size.Width / 2);
                double offsetOfTilesCenter = previewUsedRelativeRectangle.Position.Top + (previewUsedRelativeRectangle.Size.Height / 2);
                // Offset is the requested AOI center minus the rendered area center, per axis,
                // scaled to millimeters. For example, an AOI centered at 0.5 over a rendered area
                // centered at 0.4 on a 200 mm wide page gives 20 mm.
                aoiOffset = new LantavoMillimeterSize(pageDetail.Size.Width * (previewUseRelativeRectangle.Position.Left + (previewUseRelativeRectangle.Size.Width / 2) - offsetOfChoiceCenter),
                                                  pageDetail.Size.Height * (previewUseRelativeRectangle.Position.Top + (previewUseRelativeRectangle.Size.Height / 2) - offsetOfTilesCenter));
                }

            // The stamp preset is adjusted for preview by the filter container using the stamp
            // preset provider, and the result is passed into the command.
            var stampPreset = filterContainer.AdjustStampForPreview(_providers.StampPresetProvider);

            // Width and height are the clipped used rectangle, not the target size; customId is
            // the tag that completion and progress handlers use to find the callback.
            var engineParameter = new LantavoGffCommandParameterPreviewTiles(
                LantavoGffCommandPriority.NormalPriority,
                inputFile,
                fileDetail.FileType,
                previewColorSpace,
                fileDetail.ImageDataFormat,
                pageIndex,
                previewUsedMillimeterRectangle,
                customId,
                previewUsedAbsoluteRectangle.Size.Width,
                previewUsedAbsoluteRectangle.Size.Height,
                tiles,
                previewResolutionHint,
                GraphicsCoreInstance_Progress,
                previewResolution,
                filterContainer.HpglSetting,
                filterContainer.PsSetting,
                _settingController.Setting.FileFormatSetting,
                stampPreset,
                aoiOffset,
                filterContainer.ColorMode,
                pageDetail.ScanPassCache,
                iccContainer,
                filterContainer.ScanQualitySetting,
                filterContainer.PrintQualitySetting,
                previewSizeWithAoiAndScaling.OriginalSizeToTargetSizeRatio,
                filterContainer.Scaling);

            LantavoTracer.TraceInfo("Starting PreviewGeneration for file '{0}'. [ID '{1}'. AOI '{2}']", engineParameter.InputFile, customId, previewUsedMillimeterRectangle.ToString());
            _graphicsCoreCommandManager.AddCommandFromParameter(engineParameter);
            }

        /// <summary>
        /// Removes a pending preview command from the queue using the passed callback id.
        /// </summary>
        /// <param name="customIds">Array of callback ids to check for cancelation</param>
        [LantavoTraceEntryExit]
        public void CancelPreviewCreation(IEnumerable<Guid> customIds)
            {
            #region assertions

            if (customIds == null)
                {
                throw new ArgumentNullException("customIds");
                }
            if (!Initialized)
                {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
                }

            #endregion

            // Receives the removed callback only to satisfy TryRemove; canceled previews never
            // have their callback invoked, because HandlePreviewDone later finds nothing to call.
            Action<Boolean> previewCallback;
            Int32 amountCanceled = 0;

            foreach (Guid customId in customIds)
                {
                // Only ids that still have a registered callback reach the queue. Removing the
                // entry also makes the progress handler interrupt the preview if it is already
                // running.
                if (_previewCallbackCatalog.TryRemove(customId, out previewCallback))
                    {
                    // Defined per id; the foreach variable is fresh on each iteration, so each
                    // closure compares against its own customId.
                    Func<LantavoGffCommand, bool> condition = s =>
                        {
                        var result = false;
                        // Only preview and tile preview commands are matched, so a size detection
                        // sharing the same Guid tag is left queued.
                        if (s.CommandType == LantavoGffCommandType.Preview || s.CommandType == LantavoGffCommandType.PreviewTiles)
                            {
                            result = (Guid)s.CommandParameter.Tag == customId;
                            }

                        return result;
                        };

                    // Adds the number of queued commands removed for this id; commands already
                    // executing are stopped through the progress handler instead.
                    amountCanceled += _graphicsCoreCommandManager.ClearAllCommands(condition);
                    }
                }

            LantavoTracer.TraceInfo("Removed {0} preview request from graphics engine queue", amountCanceled);
            }

        /// <summary>
        /// Creates the filedetails by scanning the start page and determining the paper size.
        /// </summary>
        /// <param name="interactionId">The interaction id</param>
        /// <param name="customId">The callback id. Optional parameter of the given</param>
        /// <param name="fileInfoBasic">The file info to get details of</param>
        /// <param name="isExtended">If set to <c>true</c> full file detection is carried out</param>
        /// <param name="detectColor">if set to <c>true</c> color mode is detected</param>
        [LantavoTraceEntryExit]
        public void CalculateFileDetails(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic, Boolean isExtended, Boolean detectColor)
            {
            #region assertions

            if (fileInfoBasic == null)
                {
                throw new ArgumentNullException("fileInfoBasic");
                }
            if (!Initialized)
                {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
                }

            #endregion

            // TryAdd keeps an existing card when the interaction id is reused while a detection is
            // pending, so the new file info is ignored for that id.
            _detectionCardCatalog.TryAdd(interactionId, new LantavoClientGraphicsEngineProviderDetectionCard(interactionId, customId, fileInfoBasic));

            // Queued at low priority so detection yields to previews, which use normal priority;
            // interactionId is the tag and the three engine callbacks report file start, file end
            // and each page.
            var engineParameter = new LantavoGffCommandParameterSizeDetect(
                LantavoGffCommandPriority.LowPriority,
                fileInfoBasic.FullPath,
                isExtended,
                detectColor,
                interactionId,
                GraphicsCoreInstance_SizeDetectFileInit,
                GraphicsCoreInstance_SizeDetectFileFinished,
                GraphicsCoreInstance_SizeDetectPageFinished);

            LantavoTracer.TraceInfo("Enqueuing file detail detection for file '{1}'. [ID '{0}']", customId, engineParameter.InputFile);
            // Results arrive through the detection callbacks; the card is removed again by the
            // finished, error or canceled handler.
            _graphicsCoreCommandManager.AddCommandFromParameter(engineParameter);
            }

        /// <summary>
        /// Cancels the file detail calculation.
        /// </summary>
        /// <param name="interactionIds">The interaction ids to cancel</param>
        [LantavoTraceEntryExit]
        public void CancelFileDetailCalculation(IEnumerable<Guid> interactionIds)
            {
            #region assertions

            if (interactionIds == null)
                {
                throw new ArgumentNullException("interactionIds");
                }
            if (!Initialized)
                {
                throw new InvalidOperationException(LantavoNewToolsPortable.ExceptionFormat(DorraRoResource.SingletonNotInitialized, GetType().FullName));
                }

            #endregion

            // An empty sequence skips the queue scan and the trace.
            if (interactionIds.Any())
                {
                // Matches any queued command whose tag is one of the given Guids, whatever its
                // command type; the detection cards themselves are left for the event handlers to
                // remove.
                var amountCanceled = _graphicsCoreCommandManager.ClearAllCommands(
                    s => s?.CommandParameter?.Tag is Guid guid && interactionIds.Contains(guid));

                LantavoTracer.TraceInfo("Removed {0} out of {1} file size detections from command manager queue", amountCanceled, interactionIds.Count());
                }
            }

        /// <summary>
        /// Removes the current state of the graphics engine
        /// </summary>
        /// <returns><c>True</c> if successful</returns>
        [LantavoTraceEntryExit]
        public bool EraseGraphicsEngine()
            {
            // Deletes the whole engine folder, including the version file read by
            // GraphicsEngineVersion.
            LantavoTracer.TraceInfo("Deleting graphics engine.");
            string graphicsEngineFolder = BelriVoFactory.GraphicsEngineFolder;
            bool success = false;
            // A missing folder counts as success; only IO and access errors are turned into false,
            // and any other exception propagates.
            if (Directory.Exists(graphicsEngineFolder))
                {
                try
                    {
                    Directory.Delete(graphicsEngineFolder, true);
                    success = true;
                    LantavoTracer.TraceInfo("Graphics engine successfully deleted.");
                    }
                catch (IOException iOException)
                    {
                    LantavoTracer.TraceException(iOException);
                    }
                catch (UnauthorizedAccessException unauthorizedAccessException)
                    {
                    LantavoTracer.TraceException(unauthorizedAccessException);
                    }
                }
            else
                {
                // Nothing to delete, so the state is already erased.
                success = true;
                }

            return success;
            }

        /// <summary>
        /// Removes the version info of the graphics engine
        /// </summary>
        public void EraseGraphicsEngineVersion()
            {
            // Deleting a missing file does not throw in .NET, and a missing folder raises
            // DirectoryNotFoundException, an IOException that is traced here.
            try
                {
                string fileName = Path.Combine(BelriVoFactory.GraphicsEngineFolder, "GraphicsEngineFiles.xml");
                LantavoTracer.TraceInfo("Deleting graphics engine version info {0}.", fileName);
                // Afterwards GetGraphicsEngineVersion returns an empty string because the file no
                // longer exists.
                File.Delete(fileName);
                LantavoTracer.TraceInfo("Graphics engine version info deleted.");
                }
            catch (IOException iOException)
                {
                LantavoTracer.TraceException(iOException);
                }
            catch (UnauthorizedAccessException unauthorizedAccessException)
                {
                LantavoTracer.TraceException(unauthorizedAccessException);
                }
            }

        /// <summary>
        /// Stops the graphics engine.
        /// </summary>
        [LantavoTraceEntryExit]
        public void StopGraphicsEngine()
            {
            LantavoTracer.TraceInfo("Stopping graphics engine.");
            // The flag is cleared before the engine stops, so queue and cancel methods refuse new
            // work from here on until Initialize is called again.
            _initialized = false;
            _graphicsCoreCommandManager.StopEngine();
            }

        /// <summary>
        /// Determines whether the specified file info can be detected by the client.
        /// </summary>
        /// <param name="fileInfo">The file info.</param>
        /// <returns>
        /// <c>true</c> if the specified file info can be detected in the client otherwise, <c>false</c>.
        /// </returns>
        public Boolean CanDoDetectionInClient(ILantavoFileInfoBasic fileInfo)
            {
            #region Assertions

            if (fileInfo == null)
                {
                throw new ArgumentNullException("fileInfo");
                }

            #endregion

            // Returned as the method's result; despite its name, true means detection can run in
            // the client.
            Boolean detectionImpossible = false;
            // Files from any mailbox other than the pool always yield false.
            if (fileInfo.MailboxId == (Int32)MidaNor.Pool)
                {
                String fileExtension = Path.GetExtension(fileInfo.DisplayName).ToUpperInvariant();
                // The extension is upper-cased, so ".dwf" and ".DwFx" also match; these pool
                // formats always yield false.
                if (fileExtension == ".DWF" || fileExtension == ".DWFX")
                    {
                    detectionImpossible = false;
                    }
                else
                    {
                    ILantavoFileInfo basicFileInfo = fileInfo as ILantavoFileInfo;
                    if (basicFileInfo != null)
                        {
                        // Other pool files return true only when the file exists on disk; anything
                        // that is not an ILantavoFileInfo returns true.
                        detectionImpossible = basicFileInfo.Exists;
                        }
                    else
                        {
                        detectionImpossible = true;
                        }
                    }
                }
            return detectionImpossible;
            }

        /// <summary>
        /// Determines whether the specified file detail can be detected by the client.
        /// </summary>
        /// <param name="fileDetail">The file detail.</param>
        /// <returns>
        /// <c>true</c> if the specified file detail can be detected in the client otherwise, <c>false</c>.
        /// </returns>
        public Boolean CanDoDetectionInClient(LantavoFileDetail fileDetail)
            {
            #region Assertions

            if (fileDetail == null)
                {
                throw new ArgumentNullException("fileDetail");
                }

            #endregion

            // Corrupt files yield false without touching the file system; otherwise the decision
            // goes to the file info overload.
            Boolean detectionImpossible = fileDetail.FileType != LantavoFileType.Corrupt;
            if (detectionImpossible)
                {
                String inputFile = String.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath;
                // The result then depends on the mailbox id and existence of the file info created
                // for this path, as in the other overload.
                ILantavoFileInfo fileInfo = _fileSystemFactory.CreateFileInfo(inputFile);
                detectionImpossible = CanDoDetectionInClient(fileInfo);
                }

            return detectionImpossible;
            }

        /// <summary>
        /// Determines whether the specified file detail can be previewed.
        /// </summary>
        /// <param name="fileDetail">The file detail to check.</param>
        /// <returns>
        /// <c>true</c> if can do preview in client otherwise, <c>false</c>.
        /// </returns>
        public Boolean CanDoPreviewInClient(LantavoFileDetail fileDetail)
            {
            #region Assertions

            if (fileDetail == null)
                {
                throw new ArgumentNullException("fileDetail");
                }

            #endregion

            // True only when the download path, or the original file name if no download path is
            // set, exists on disk and the file is not marked corrupt.
            return (File.Exists(String.IsNullOrWhiteSpace(fileDetail.DownloadFilePath) ? fileDetail.OriginalFileName : fileDetail.DownloadFilePath))
                && fileDetail.FileType != LantavoFileType.Corrupt;
            }

        /// <summary>
        /// Fired when the file detail is created
        /// </summary>
        public event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsInitialized;

        /// <summary>
        /// Raise is given the event and this instance as sender.
        /// </summary>
        private void OnFileDetailsInitialized(LantavoGraphicsEngineProviderFileDetailEventArgs e)
            {
            LantavoNewToolsPortable.Raise(FileDetailsInitialized, this, e);
            }

        /// <summary>
        /// Fired when the file detail is created
        /// </summary>
        public event EventHandler<LantavoGraphicsEngineProviderFileDetailEventArgs> FileDetailsDone;

        private void OnFileDetailsDone(LantavoGraphicsEngineProviderFileDetailEventArgs e)
            {
            LantavoNewToolsPortable.Raise(FileDetailsDone, this, e);
            }

        /// <summary>
        /// Fired when the page detail is created
        /// </summary>
        public event EventHandler<LantavoGraphicsEngineProviderPageDetailEventArgs> PageDetailAvailable;

        private void OnPageDetailAvailable(LantavoGraphicsEngineProviderPageDetailEventArgs e)
            {
            LantavoNewToolsPortable.Raise(PageDetailAvailable, this, e);
            }

        #endregion

        #region event handlers

        /// <summary>
        /// Routes successful command completion by parameter type: detection only drops its card,
        /// because FileDetailsDone is raised by the size detect file finished callback; previews
        /// get their callback with true.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandFinished(object sender, LantavoExecutingCommandEventArgs eventArgs)
            {
            try
                {
                // Without a parameter there is no tag, so neither a callback nor a card can be
                // found.
                if (eventArgs?.CommandParameter == null)
                    {
                    LantavoTracer.TraceThisCannotHappen("There's an result that cannot be forwarded. Can this happen?");
                    return;
                    }

                // Tag is cast to Guid, and a non-Guid tag throws InvalidCastException, which the
                // catch below traces.
                if (eventArgs.CommandParameter is LantavoGffCommandParameterSizeDetect)
                    {
                    RemoveDetectionCard((Guid)eventArgs.CommandParameter.Tag);
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreview)
                    {
                    // The preview and tile preview branches behave the same; both call
                    // HandlePreviewDone with their tag.
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, true);
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreviewTiles)
                    {
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, true);
                    }
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// Failures drop the detection card without raising an event and report false to preview
        /// callbacks.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandError(object sender, LantavoExecutingCommandEventArgs eventArgs)
            {
            try
                {
                if (eventArgs?.CommandParameter == null)
                    {
                    LantavoTracer.TraceThisCannotHappen("There's an error that cannot be forwarded. Can this happen?");
                    return;
                    }

                // Same routing by parameter type as the finished handler, differing only in the
                // false result passed to previews.
                if (eventArgs.CommandParameter is LantavoGffCommandParameterSizeDetect)
                    {
                    RemoveDetectionCard((Guid)eventArgs.CommandParameter.Tag);
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreview)
                    {
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, false);
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreviewTiles)
                    {
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, false);
                    }
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// Unlike finished and error, cancellation raises FileDetailsDone with a null file detail
        /// so listeners learn the detection ended without result.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreCommandManager_ExecutingCommandCanceled(object sender, LantavoExecutingCommandEventArgs eventArgs)
            {
            try
                {
                if (eventArgs?.CommandParameter == null)
                    {
                    LantavoTracer.TraceThisCannotHappen("There's an error that cannot be forwarded. Can this happen?");
                    return;
                    }

                if (eventArgs.CommandParameter is LantavoGffCommandParameterSizeDetect)
                    {
                    // The removed card supplies the interaction and custom ids; if it was already
                    // removed, only a warning is traced.
                    LantavoClientGraphicsEngineProviderDetectionCard detectionCard = RemoveDetectionCard((Guid)eventArgs.CommandParameter.Tag);
                    if (detectionCard != null)
                        {
                        OnFileDetailsDone(new LantavoGraphicsEngineProviderFileDetailEventArgs(null, detectionCard.InteractionId, detectionCard.CustomId));
                        }
                    else
                        {
                        LantavoTracer.TraceWarning("No detection card found for {0}", eventArgs.CommandParameter.Tag);
                        }
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreview)
                    {
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, false);
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreviewTiles)
                    {
                    HandlePreviewDone((Guid)eventArgs.CommandParameter.Tag, false);
                    }
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// Forwards each detected page with its index and the card's ids. If the card is gone,
        /// accessing it throws and the catch below traces it.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectPageFinished(object sender, LantavoPageDetailDetectEventArgs eventArgs)
            {
            try
                {
                // Rejects missing page details and tags that are not Guids, since the card lookup
                // needs the Guid.
                if (eventArgs?.PageDetail == null || !(eventArgs.Tag is Guid))
                    {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoPageDetailDetectEventArgs).Name);
                    return;
                    }

                var detectionCard = GetDetectionCard((Guid)eventArgs.Tag);

                OnPageDetailAvailable(new LantavoGraphicsEngineProviderPageDetailEventArgs(eventArgs.PageDetail, eventArgs.IndexWithinPageDetails, detectionCard.InteractionId, detectionCard.CustomId));
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// First detection callback: fills the engine's file detail from the card's file info and
        /// announces it with FileDetailsInitialized.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectFileInit(object sender, LantavoFileDetailDetectEventArgs eventArgs)
            {
            try
                {
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                    {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoFileDetailDetectEventArgs).Name);
                    return;
                    }

                var detectionCard = GetDetectionCard((Guid)eventArgs.Tag);
                // Overwrites hash, name, size and timestamp with the stored file info before
                // listeners see the detail.
                detectionCard.AdjustFileDetailData(eventArgs.FileDetail);

                OnFileDetailsInitialized(new LantavoGraphicsEngineProviderFileDetailEventArgs(eventArgs.FileDetail, detectionCard.InteractionId, detectionCard.CustomId));
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// Final detection callback: the detail is adjusted again, because the engine may deliver a
        /// new file detail object here, and then FileDetailsDone is raised.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_SizeDetectFileFinished(object sender, LantavoFileDetailDetectEventArgs eventArgs)
            {
            try
                {
                if (eventArgs?.FileDetail == null || !(eventArgs.Tag is Guid))
                    {
                    LantavoTracer.TraceError("invalid {0}", typeof(LantavoFileDetailDetectEventArgs).Name);
                    return;
                    }

                // A file with no pages is only warned about; the event is still raised.
                if (!eventArgs.FileDetail.PageDetails.Any())
                    {
                    LantavoTracer.TraceWarning("No Page details found!");
                    }

                var detectionCard = GetDetectionCard((Guid)eventArgs.Tag);
                detectionCard.AdjustFileDetailData(eventArgs.FileDetail);

                OnFileDetailsDone(new LantavoGraphicsEngineProviderFileDetailEventArgs(eventArgs.FileDetail, detectionCard.InteractionId, detectionCard.CustomId));
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        /// <summary>
        /// Runs during engine work and asks the engine to stop a preview whose id is no longer in
        /// the callback catalog, either because CancelPreviewCreation removed it or because it
        /// already completed.
        /// </summary>
        [LantavoTraceEntryExit]
        private void GraphicsCoreInstance_Progress(object sender, LantavoExecutingCommandProgressEventArgs eventArgs)
            {
            try
                {
                if (eventArgs?.CommandParameter == null)
                    {
                    LantavoTracer.TraceThisCannotHappen("There's an result that cannot be forwarded. Can this happen?");
                    return;
                    }

                if (eventArgs.CommandParameter is LantavoGffCommandParameterPreview previewParameter)
                    {
                    // A lookup without removal; the entry must stay so the completion handler can
                    // still invoke the callback.
                    if (!_previewCallbackCatalog.TryGetValue((Guid)previewParameter.Tag, out _))
                        {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling preview GFF call with id {0}", (Guid)previewParameter.Tag);
                        }
                    }
                else if (eventArgs.CommandParameter is LantavoGffCommandParameterPreviewTiles previewTilesParameter)
                    {
                    if (!_previewCallbackCatalog.TryGetValue((Guid)previewTilesParameter.Tag, out _))
                        {
                        eventArgs.DoInterrupt = true;
                        LantavoTracer.TraceInfo("Canceling tile preview GFF call with id {0}", (Guid)previewTilesParameter.Tag);
                        }
                    }
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                }
            }

        #endregion

        #region private helper methods

        #region interop
        /// <summary>
        /// Win32 imports used only by GetIcmDisplayProfileName to read the screen's ICC profile
        /// file name.
        /// </summary>
        internal static class Native
            {
            [DllImport("gdi32.dll", SetLastError = true)]
            internal static extern bool GetICMProfile(
                IntPtr hDC, ref uint lpcbName, StringBuilder lpszFilename);

            [DllImport("user32.dll")]
            internal static extern IntPtr GetDC(IntPtr hWnd);

            [DllImport("user32.dll", SetLastError = true)]
            internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
            }
        #endregion

        /// <summary>
        /// Asks Windows for the screen's ICC profile file name in two calls: one to learn the
        /// needed length, one to fill the buffer. Returns null on failure or exception.
        /// </summary>
        private static String GetIcmDisplayProfileName()
            {
            try
                {
                String icmDisplayProfileName = null;
                IntPtr hDC, hScreenDC = new IntPtr(0);
                uint lpcbName = 0;
                // A zero window handle requests the device context of the whole screen.
                hDC = Native.GetDC(new IntPtr(0));
                if (hDC != IntPtr.Zero)
                    {
                    // Empty buffer, with lpcbName still zero, so the first call only reports the
                    // required length.
                    StringBuilder strICMProf = new StringBuilder();
                    // Get required size for strICMProf
                    if (!Native.GetICMProfile(hDC, ref lpcbName, strICMProf))
                        {
                        // Set required length for strICMProf
                        strICMProf.Capacity = (Int32)lpcbName + 1;
                        // Second call with capacity set to the reported length plus one for the
                        // terminating character.
                        if (Native.GetICMProfile(hDC, ref lpcbName, strICMProf))
                            {
                            icmDisplayProfileName = strICMProf.ToString();
                            }
                        else
                            {
                            LantavoTracer.TraceError("Error in GetICMProfile(): {0}", Marshal.GetLastWin32Error());
                            }
                        }
                    else
                        {
                        LantavoTracer.TraceError("Error in GetICMProfile(): {0}", Marshal.GetLastWin32Error());
                        }

                    // Released with the same zero window handle that GetDC was called with.
                    Native.ReleaseDC(hScreenDC, hDC);
                    }

                LantavoTracer.TraceInfo("Filename of the Display ICC-Profile: {0}", icmDisplayProfileName);

                return icmDisplayProfileName;
                }
            catch (Exception exception)
                {
                LantavoTracer.TraceException(exception);
                return null;
                }
            }

        /// <summary>
        /// Removal and invocation are paired so a second completion event for the same id finds no
        /// callback; the callback runs on the thread that raised the event.
        /// </summary>
        private void HandlePreviewDone(Guid guid, Boolean success)
            {
            Action<bool> previewCallback;
            _previewCallbackCatalog.TryRemove(guid, out previewCallback);
            if (previewCallback != null)
                previewCallback(success);
            }

        /// <summary>
        /// Returns null when no card is stored for the id; callers above use the result directly.
        /// </summary>
        private LantavoClientGraphicsEngineProviderDetectionCard GetDetectionCard(Guid interactionId)
            {
            LantavoClientGraphicsEngineProviderDetectionCard detectionCard;
            _detectionCardCatalog.TryGetValue(interactionId, out detectionCard);
            return detectionCard;
            }

        /// <summary>
        /// Removes and returns the card, or null when it was never added or already removed.
        /// </summary>
        private LantavoClientGraphicsEngineProviderDetectionCard RemoveDetectionCard(Guid interactionId)
            {
            LantavoClientGraphicsEngineProviderDetectionCard detectionCard;
            _detectionCardCatalog.TryRemove(interactionId, out detectionCard);
            return detectionCard;
            }

        /// <summary>
        /// None and any unlisted value return null; only Small, Medium and Large give a pixel size.
        /// </summary>
        private static LantavoPixelSize DefaultPixelSize(LantavoStandardPreviewSize standardPreviewSize)
            {
            switch (standardPreviewSize)
                {
                case LantavoStandardPreviewSize.Small:
                    return new LantavoPixelSize(128, 96);
                case LantavoStandardPreviewSize.Medium:
                    return new LantavoPixelSize(400, 300);
                case LantavoStandardPreviewSize.Large:
                    return new LantavoPixelSize(1024, 768);
                case LantavoStandardPreviewSize.None:
                default:
                    return null;
                }
            }

        /// <summary>
        /// Reads the version from the engine's file list XML in the shared engine folder; a missing
        /// file or a SerializationException gives an empty string.
        /// </summary>
        private static String GetGraphicsEngineVersion()
            {
            String version;

            try
                {
                String filePath = Path.Combine(BelriVoFactory.GraphicsEngineFolder, "GraphicsEngineFiles.xml");

                if (!File.Exists(filePath))
                    {
                    LantavoTracer.TraceWarning("Graphics engine version file not found");
                    return String.Empty;
                    }

                // The version is taken from the header's XML file entry of the deserialized file
                // list.
                version = LantavoXmlManager.XmlToEntity<LantavoFileList>(filePath, new XmlSerializer(typeof(LantavoFileList))).LantavoHeader.XmlFile.Version;
                }
            catch (SerializationException serializationException)
                {
                LantavoTracer.TraceException(serializationException);
                version = String.Empty;
                }

            return version;
            }

        #endregion

        #region helper classes

        /// <summary>
        /// Holds the ids and file info of one pending size detection between queuing and
        /// completion, so the engine's results can be tied back to the request.
        /// </summary>
        private sealed class LantavoClientGraphicsEngineProviderDetectionCard
            {
            #region construction and destruction
            public LantavoClientGraphicsEngineProviderDetectionCard(Guid interactionId, Guid? customId, ILantavoFileInfoBasic fileInfoBasic)
                {
                InteractionId = interactionId;
                CustomId = customId;
                FileInfo = fileInfoBasic;
                }
            #endregion

            #region public properties

            public ILantavoFileInfoBasic FileInfo { get; private set; }

            public Guid InteractionId { get; private set; }

            public Guid? CustomId { get; private set; }

            #endregion

            #region public methods

            /// <summary>
            /// Copies the stored file info onto a detected file detail, replacing engine-reported
            /// hash, size and timestamp with the client's values.
            /// </summary>
            public void AdjustFileDetailData(LantavoFileDetail fileDetail)
                {
                #region Assertions

                if (fileDetail == null)
                    {
                    throw new ArgumentNullException("fileDetail");
                    }

                #endregion

                fileDetail.HashCode = FileInfo.Fingerprint;
                // With no full path, the detected name is kept, and only a null name is replaced
                // with an empty string so it is never null afterwards.
                if (FileInfo.FullPath != null)
                    {
                    fileDetail.OriginalFileName = FileInfo.FullPath;
                    }
                else
                    {
                    LantavoTracer.TraceWarning(@"'FileInfo.FullPath' is null. Does not get applied to 'fileDetail.OriginalFileName'.");
                    if (fileDetail.OriginalFileName == null)
                        {
                        fileDetail.OriginalFileName = String.Empty;
                        LantavoTracer.TraceWarning(@"'fileDetail.OriginalFileName' is null. Set to String.Empty now.");
                        }
                    }

                fileDetail.FileSizeInBytes = FileInfo.Size;

                // Without a timestamp, the current local time stands in as the last modified time.
                if (FileInfo.Timestamp.HasValue)
                    {
                    fileDetail.FilePoolFileLastModified = FileInfo.Timestamp.Value;
                    }
                else
                    {
                    fileDetail.FilePoolFileLastModified = DateTime.Now;
                    }
                }
            #endregion
            }

        #endregion
        }
    }
