/*
 * Builds a ready-to-use template job: one file holding one page, one area, one panel and one job
 * object. The area is filled from the first publicly visible, active entry of each injected preset
 * manager, and a default printer, media and print mode are chosen for it.
 * CreateJobFileStructureForTemplate wraps CreateJobPageStructureForTemplate. That method uses
 * CreateDefaultPrintQualitySetting when there is no print-quality preset and calls the static
 * ApplyDefaultTargetToJobArea last. Every injected manager is reached with null-conditional
 * access, so a missing manager only leaves the matching setting at its constructed default.
 * DefaultPresets returns the same first-active entries as a flat list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using De.DorraRo;
using De.DorraRo.Model;
using De.Lantavo.Printer;
using Ninject;

namespace De.Lantavo.Server.Logic
{
    /// <summary>
    /// Holds no state beyond the injected collaborators, so one instance can build any number of
    /// templates.
    /// </summary>
    public class LantavoJobItemHelper
    {

        #region Fields

        /// <summary>
        /// All of these may be null in practice; every use below goes through `?.` or an explicit
        /// null check instead of failing.
        /// </summary>
        private ILantavoTargetManager _targetManager;
        private ILantavoMediaManager _mediaManager;
        private ILantavoPageSizeManager _pageSizeManager;
        private ILantavoColorProfileProvider _colorProfileProvider;
        private ILantavoPresetManager<LantavoPrintQualityPreset> _printQualityPresetManager;
        private ILantavoPresetManager<LantavoHpglPreset> _hpglPresetManager;
        private ILantavoPresetManager<LantavoPsPreset> _postscriptPresetManager;
        private ILantavoPresetManager<LantavoStampPreset> _stampPresetManager;
        private ILantavoPresetManager<LantavoFoldingPreset> _foldingPresetManager;
        private ILantavoPresetManager<LantavoTechnicalLabelPreset> _technicalLabelPresetManager;

        #endregion

        #region Constructors

        /// <summary>
        /// Ninject calls this constructor; the arguments are stored without validation, which
        /// matches the null-tolerant use of each field.
        /// </summary>
        [Inject]
        [LantavoTraceEntryExit]
        public LantavoJobItemHelper(ILantavoMediaManager mediaManager, ILantavoTargetManager targetManager, ILantavoPageSizeManager pageSizeManager, ILantavoColorProfileProvider colorProfileProvider, 
            ILantavoPresetManager<LantavoPrintQualityPreset> printQualityPresetManager, ILantavoPresetManager<LantavoHpglPreset> hpglPresetManager, ILantavoPresetManager<LantavoPsPreset> postscriptPresetManager, 
            ILantavoPresetManager<LantavoStampPreset> stampPresetManager, ILantavoPresetManager<LantavoFoldingPreset> foldingPresetManager, ILantavoPresetManager<LantavoTechnicalLabelPreset> technicalLabelPresetManager)
        {
            _mediaManager = mediaManager;
            _targetManager = targetManager;
            _pageSizeManager = pageSizeManager;
            _colorProfileProvider = colorProfileProvider;

            _printQualityPresetManager = printQualityPresetManager;
            _hpglPresetManager = hpglPresetManager;
            _postscriptPresetManager = postscriptPresetManager;
            _stampPresetManager = stampPresetManager;
            _foldingPresetManager = foldingPresetManager;
            _technicalLabelPresetManager = technicalLabelPresetManager;
        }

        #endregion

        #region Methods


        /// <summary>
        /// Returns at most six entries, in this order: HPGL, print quality, page size, PostScript,
        /// stamp and folding. The technical-label manager is not consulted here. A null manager or
        /// one with no public visible active entry contributes nothing, so the result can be empty
        /// but is never null.
        /// </summary>
        public IEnumerable<ILantavoListEntry> DefaultPresets()
        {
            List<ILantavoListEntry> tmpList = new List<ILantavoListEntry>();
            ILantavoListEntry tmpPreset;
            tmpPreset = _hpglPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            tmpPreset = _printQualityPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            tmpPreset = _pageSizeManager?.PageSizeHelperList.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            tmpPreset = _postscriptPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            tmpPreset = _stampPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            tmpPreset = _foldingPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPreset != null)
            {
                tmpList.Add(tmpPreset);
            }
            return tmpList;
        }

        /// <summary>
        /// The file gets empty name, original name and hash, and a null FileDetail. Any exception
        /// thrown while building the page, such as no installed printer, propagates to the caller.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobFile CreateJobFileStructureForTemplate(bool useHostPrinter, bool isColor)
        {
            LantavoJobFile tmpJobFile = new LantavoJobFile { DisplayName = string.Empty, OriginalFileName = string.Empty, FileDetail = null, HashCode = string.Empty };
            LantavoJobPage tmpJobPage = CreateJobPageStructureForTemplate(useHostPrinter, isColor);
            tmpJobFile.JobPages.Add(tmpJobPage);
            return tmpJobFile;
        }

        /// <summary>
        /// Fills every area setting before linking the area and panel into the page, so the page
        /// returned is complete. Presets are taken as the first public visible active entry in each
        /// manager's own order.
        /// </summary>
        [LantavoTraceEntryExit]
        public LantavoJobPage CreateJobPageStructureForTemplate(bool useHostPrinter, bool isColor)
        {
            LantavoJobPage tmpJobPage = new LantavoJobPage();

            tmpJobPage.Title = string.Empty;
            tmpJobPage.PageIndex = 0;
            // DisplayNumber is the zero-based PageIndex plus one, so index 0 is shown as "Page 1".
            tmpJobPage.DisplayNumber = tmpJobPage.PageIndex + 1;
            tmpJobPage.DisplayName = "Page {0}".InvariantFormat(tmpJobPage.DisplayNumber);

            LantavoJobArea tmpJobArea = new LantavoJobArea();
            tmpJobArea.DisplayNumber = 1;
            tmpJobArea.DisplayName = "Area {0}".InvariantFormat(tmpJobArea.DisplayNumber);
            // The area spans from 0 to 1 in both directions starting at the origin; the panel
            // below uses the same rectangle.
            tmpJobArea.Rectangle.Position.Left = 0.0d;
            tmpJobArea.Rectangle.Position.Top = 0.0d;
            tmpJobArea.Rectangle.Size.Width = 1.0d;
            tmpJobArea.Rectangle.Size.Height = 1.0d;

            // Both settings are created fresh so the preset content below has a target; without a
            // preset they keep their constructor defaults.
            tmpJobArea.HpglSetting = new LantavoHpglSetting();
            tmpJobArea.PsSetting = new LantavoPsSetting();

            LantavoPrintQualityPreset tmpPrintQualityPreset;


            LantavoHpglPreset tmpHpglPreset = _hpglPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpHpglPreset != null)
            {
                tmpJobArea.HpglSetting.CopyContentFrom(tmpHpglPreset.Setting);
            }

            LantavoPsPreset tmpPsPreset = _postscriptPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpPsPreset != null)
            {
                tmpJobArea.PsSetting.CopyContent(tmpPsPreset.Setting);
            }

            // Stamp and folding presets are referenced by Id rather than copied into the area.
            LantavoStampPreset tmpStampPreset = _stampPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpStampPreset != null)
            {
                tmpJobArea.StampId = tmpStampPreset.Id;
            }

            LantavoFoldingPreset tmpFoldingPreset = _foldingPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpFoldingPreset != null)
            {
                tmpJobArea.Finishing.FoldingId = tmpFoldingPreset.Id;
            }
            // Set after the folding lookup and independent of it, so the exit tray is None with or
            // without a folding preset.
            tmpJobArea.Finishing.ExitTray = LantavoExitTrayLocation.None;

            LantavoTechnicalLabelPreset tmpTechnicalLabelPreset = _technicalLabelPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());
            if (tmpTechnicalLabelPreset != null)
            {
                // Only these three label properties are taken from the preset's setting.
                tmpJobArea.TechnicalLabel.UseLabel = tmpTechnicalLabelPreset.Setting.UseLabel;
                tmpJobArea.TechnicalLabel.Position = tmpTechnicalLabelPreset.Setting.Position;
                tmpJobArea.TechnicalLabel.LabelFields = tmpTechnicalLabelPreset.Setting.LabelFields;
            }

            // One automatic horizontal panel whose width is the printer's maximum X size. If no
            // matching printer exists, PanelWidth keeps its constructed value.
            tmpJobArea.PanelSetting.HorizontalPanelMode = LantavoPanelMode.Auto;
            tmpJobArea.PanelSetting.HorizontalCount = 1;
            if (useHostPrinter)
            {
                var tmpHostPrinter = _targetManager?.HostPrinter;
                if (tmpHostPrinter != null)
                {
                    tmpJobArea.PanelSetting.PanelWidth = tmpHostPrinter.MaximumSize.X;
                }
            }
            else
            {
                // This picks the guest printer from InstalledPrinters. ApplyDefaultTargetToJobArea
                // picks its printer from Targets by IsHostPrinter, so the two choices are made
                // independently.
                var tmpGuestPrinter = _targetManager?.InstalledPrinters.FirstOrDefault(x => x.IsGuestPrinter);
                if (tmpGuestPrinter != null)
                {
                    tmpJobArea.PanelSetting.PanelWidth = tmpGuestPrinter.MaximumSize.X;
                }
            }

            tmpJobArea.PrintSetting.NestingMode = LantavoNestMode.Off;

            tmpJobArea.Label.Text = "DUMMY";
            tmpJobArea.Watermark.Dummy = "DUMMY";

            // Looked up here because the preset's PrintModeTagId is needed for the target
            // selection a few lines below.
            tmpPrintQualityPreset = _printQualityPresetManager?.Presets.FirstOrDefault(x => x.IsPublicVisibleActive());

            if (tmpPrintQualityPreset != null)
            {
                // CreateFilters returns the setting it is called on. The preset is then applied
                // onto that filtered setting.
                tmpJobArea.PrintQualitySetting = new LantavoPrintQualitySetting().CreateFilters();
                tmpPrintQualityPreset.ApplySettingTo(tmpJobArea.PrintQualitySetting);
            }
            else
            {
                tmpJobArea.PrintQualitySetting = CreateDefaultPrintQualitySetting();
            }

            // Becomes -1 with no print-quality preset and is widened to long for the call. With -1
            // the tag match usually finds nothing, so the first print mode of the chosen media is
            // used.
            int tmpPrintModeTagId = tmpPrintQualityPreset?.PrintModeTagId ?? -1;
            // Guarding here keeps the static method's ArgumentNullException checks from firing.
            // With either manager missing, TargetId and the media and print-mode identifiers stay
            // unset.
            if (_targetManager != null && _mediaManager != null)
            {
                ApplyDefaultTargetToJobArea(_targetManager, _mediaManager, tmpJobArea, tmpPrintModeTagId, useHostPrinter, isColor);
            }
            // Falls back to 0 when there is no page-size manager or no active entry. Scaling and
            // placement are initialised with the same id.
            int tmpPageSizeHelper = _pageSizeManager?.PageSizeHelperList.FirstOrDefault(x => x.IsPublicVisibleActive())?.Id ?? 0;

            tmpJobArea.ScalingSetting.Initialize(tmpPageSizeHelper);
            tmpJobArea.PlacementSetting.Initialize(tmpPageSizeHelper);
            tmpJobArea.EffectiveScalingPlacement.ScalingFactor = 1.0d;
            // A feeder media size of -1 and UseDefaultMedia true leave media selection to the
            // defaults chosen above.
            tmpJobArea.RequestedFeederType = LantavoFeederType.Auto;
            tmpJobArea.RequestedFeederMediaSizeId = -1;
            tmpJobArea.UseDefaultMedia = true;
            tmpJobArea.IgnoreWastage = false;
            tmpJobArea.ImageEnhancement = -1;
            tmpJobArea.UserRotation = LantavoRotation.Ccw90;
            tmpJobArea.Mirroring = LantavoMirroring.None;

            LantavoJobPanel tmpJobPanel = new LantavoJobPanel();
            tmpJobPanel.DisplayNumber = 1;
            tmpJobPanel.DisplayName = "Panel {0}".InvariantFormat(tmpJobPanel.DisplayNumber);
            tmpJobPanel.Rectangle.Position.Left = 0.0d;
            tmpJobPanel.Rectangle.Position.Top = 0.0d;
            tmpJobPanel.Rectangle.Size.Width = 1.0d;
            tmpJobPanel.Rectangle.Size.Height = 1.0d;
            tmpJobPanel.Copies = 1;
            tmpJobPanel.Copies = 1;

            // The object is built by the static helper and then numbered as the first set and
            // first copy, both zero.
            LantavoJobObject tmpJobObject = LantavoJobItemHelperStatic.ConstructOneJobObject();
            tmpJobObject.SetNumber = 0;
            tmpJobObject.CopyNumber = 0;

            tmpJobPanel.JobObjects.Add(tmpJobObject);


            tmpJobPage.JobAreas.Add(tmpJobArea);
            tmpJobArea.JobPanels.Add(tmpJobPanel);

            return tmpJobPage;
        }

        /// <summary>
        /// Selects a printer, then a media and a print mode on it, and writes all three into
        /// jobArea. Throws ArgumentNullException for a null manager or area. Throws
        /// InvalidOperationException when no installed printer or no usable media exists.
        /// </summary>
        [LantavoTraceEntryExit]
        public static void ApplyDefaultTargetToJobArea(ILantavoTargetManager targetManager, ILantavoMediaManager mediaManager, LantavoJobArea jobArea, long printModeTagId, bool useHostPrinter, bool isColor)
        {
            if (targetManager == null)
            {
                throw new ArgumentNullException(nameof(targetManager));
            }
            if (mediaManager == null)
            {
                throw new ArgumentNullException(nameof(mediaManager));
            }
            if (jobArea == null)
            {
                throw new ArgumentNullException(nameof(jobArea));
            }
            IEnumerable<LantavoInstalledPrinter> tmpAvailablePrinters = targetManager.Targets.OfType<LantavoInstalledPrinter>();
            // Prefers the first printer whose IsHostPrinter equals useHostPrinter and otherwise
            // takes any installed printer. For example, if useHostPrinter is false and only a host
            // printer is installed, the host printer is still used.
            LantavoInstalledPrinter tmpPrinter = tmpAvailablePrinters.FirstOrDefault(x => x.IsHostPrinter == useHostPrinter) ?? tmpAvailablePrinters.FirstOrDefault();
            if (tmpPrinter == null)
            {
                LantavoTracer.TraceError("No installed printer found.");
                throw new InvalidOperationException("No installed printer found.");
            }

            // The color flag only decides which of the printer's two default media ids is
            // preferred.
            long tmpDefaultMediaId = isColor ? tmpPrinter.DefaultColorMediaId : tmpPrinter.DefaultMonoMediaId;

            // Media fallback runs in three steps: first the printer's default media id, then the
            // first loaded subset with a media type, then any subset with a media type. If the
            // subsets are null, no media is found.
            IEnumerable<LantavoMediaInfoSubset> tmpMediaInfoSubsets = mediaManager.GetMediaInfoSubsetsByTargetId(tmpPrinter.Id);
            LantavoMediaInfoSubset tmpMediaInfo = null;
            if (tmpMediaInfoSubsets != null)
            {
                tmpMediaInfo = tmpMediaInfoSubsets.FirstOrDefault(x => x.Identifier.MediaId == tmpDefaultMediaId);
                if (tmpMediaInfo == null)
                {
                    tmpMediaInfo = tmpMediaInfoSubsets.FirstOrDefault(x => x.IsLoaded && x.MediaType != null);
                }
                if (tmpMediaInfo == null)
                {
                    tmpMediaInfo = tmpMediaInfoSubsets.FirstOrDefault(x => x.MediaType != null);
                }
            }
            if (tmpMediaInfo != null)
            {
                // A subset counts as a tag match only when its TagType is not None. Otherwise the
                // first print mode is taken, and First throws InvalidOperationException if the
                // media has no print modes.
                LantavoPrintModeSubset tmpPrintModeSubset = tmpMediaInfo.PrintModeSubsets.FirstOrDefault(x => x.Identifier.TagId == printModeTagId && x.Identifier.TagType != LantavoTagType.None);
                if (tmpPrintModeSubset == null)
                {
                    tmpPrintModeSubset = tmpMediaInfo.PrintModeSubsets.First();
                }

                // Fields are written only after both printer and media are resolved, so every
                // failure path leaves jobArea unchanged.
                jobArea.TargetId = tmpPrinter.Id;
                jobArea.MediaIdentifier.UpdateFrom(tmpMediaInfo.Identifier);
                jobArea.PrintModeIdentifier.UpdateFrom(tmpPrintModeSubset.Identifier);
            }
            else
            {
                // The logged count is 0 when the media manager returned null rather than an empty
                // sequence.
                LantavoTracer.TraceError("No media info subset found for target ID: '{0}', media ID: '{1}', available media count: '{2}'.", tmpPrinter.Id, tmpDefaultMediaId, tmpMediaInfoSubsets != null ? tmpMediaInfoSubsets.Count() : 0);
                throw new InvalidOperationException("No media info subset found.");
            }
        }

        /// <summary>
        /// Used only when no print-quality preset exists. It sets automatic color, colour
        /// management off and relative colorimetric intent. The RGB and CMYK input profiles are the
        /// first active entries of each color space, or -1 when none exists or there is no
        /// provider.
        /// </summary>
        private LantavoPrintQualitySetting CreateDefaultPrintQualitySetting()
        {
            LantavoPrintQualitySetting tmpPrintQualitySetting = new LantavoPrintQualitySetting().CreateFilters();
            tmpPrintQualitySetting.ColorMode = LantavoColorMode.AutomaticColor;
            tmpPrintQualitySetting.ColorManagementColorSpace = LantavoColorManagementColorSpace.Off;
            tmpPrintQualitySetting.IccSetting.RenderingIntent = LantavoRenderingIntent.RelativeColorimetric;

            tmpPrintQualitySetting.IccSetting.RgbInputProfileId = _colorProfileProvider?.ActiveListEntries.FirstOrDefault(colorProfileItem => colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Rgb)?.Id ?? -1;
            tmpPrintQualitySetting.IccSetting.CmykInputProfileId = _colorProfileProvider?.ActiveListEntries.FirstOrDefault(colorProfileItem => colorProfileItem.InputColorManagementColorSpace == LantavoColorManagementColorSpace.Cmyk)?.Id ?? -1;

            return tmpPrintQualitySetting;
        }


        #endregion
    }
}
