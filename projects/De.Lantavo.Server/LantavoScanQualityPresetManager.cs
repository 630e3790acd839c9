/*
 * Builds the three fixed system scan quality presets (Line, Line/Photo and Photo, with ids 1 to 3)
 * and adds them to SystemUserList when the base class asks for its system list. The constructor
 * only passes the ScanQualityPreset change flag, the "scan_quality_presets.xml" file name and both
 * managers to LantavoPresetManager. It also passes true for enforceOneActiveItem, null for the
 * lock and true for userFileEnabled. That base constructor takes the list directory from
 * settingManager.ServerSetting.DatabaseDirectory and throws ArgumentNullException when
 * sessionManager or settingManager is null. All the preset content is hard-coded here, so the
 * stored preset values change only when this method changes.
 */
using System;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides an <see cref="LantavoScanQualityPreset"/> cache.
    /// </summary>
    public class LantavoScanQualityPresetManager : LantavoPresetManager<LantavoScanQualityPreset>
    {
        /// <summary>
        /// Creates an instance of type <see cref="LantavoScanQualityPresetManager"/>.
        /// </summary>
        /// <param name="sessionManager">
        /// A <see cref="ILantavoSessionManager"/> instance used to notify all other clients of new
        /// or removed users.
        /// </param>
        /// <param name="settingManager">
        /// A <see cref="ILantavoSettingManager"/> instance providing the server settings.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="sessionManager"/> is <see langword="null"/>
        /// or if <paramref name="settingManager"/> is <see langword="null"/>.
        /// </exception>
        [Inject]
        public LantavoScanQualityPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager)
            : base(
                  // changes...
                  LantavoChanges.ScanQualityPreset,
                  // file name...
                  "scan_quality_presets.xml",
                  // managers...
                  sessionManager,
                  settingManager, 
                  true, null, true)
        {
        }
        /// <summary>
        /// Initializes all system lists.
        /// </summary>
        protected override void InitSystemList()
        {
            // InitSystemList depends on SystemUserList already being created, so a missing list
            // fails fast here instead of failing on the first AddListEntry call. The guard has the
            // same message as the one in the scaling placement manager.
            if (SystemUserList == null) {
                throw new InvalidOperationException("{0} not yet created".ExceptionFormat(nameof(SystemUserList)));
            }
            
            #region Line
            // Ids are fixed literals rather than counted up as in the scaling placement manager,
            // so each preset keeps its id even if the blocks are reordered.
            // SetLocalizedDisplayName receives the resource key name and a literal English name,
            // and its return value is the object the rest of this block configures.
            var line = new LantavoScanQualityPreset {
                Id = 1, IsActive = true, TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.Line }.SetLocalizedDisplayName(nameof(LantavoServerResource.ScanQualityPreset_Line_Name), "Line");
            // All three presets use the same top-level values: BlackAndWhiteOrGrayMode Color, both
            // the black-and-white/gray and the color variants active, and ScannerId -1.
            line.BlackAndWhiteOrGrayMode = LantavoColorMode.Color;
            line.BlackAndWhiteOrGrayActive = true;
            line.ColorActive = true;
            line.ScannerId = -1;
            var lineScaSettings = line.ScannerSetting;
            // Line's scanner settings differ from the other two presets in original type Line,
            // Sharpness 2 and despeckling switched on. It shares the automatic threshold mode and
            // background removal with Line/Photo.
            lineScaSettings.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.Line;
            lineScaSettings.AutomaticThresholdMode = true;
            lineScaSettings.Threshold = 9;
            lineScaSettings.Sharpness = 2;
            lineScaSettings.RemoveBackground = true;
            lineScaSettings.Despeckle = true;

            // The mono filter chain is set up identically in all three presets. Its black/white
            // point and snap black/white levels are non-adaptive, black is 0 and white is 255, and
            // only Value0 is set, so the mono chain works on a single channel.
            var lineMono = line.FilterChainMono;
            var lineMonoBwp = lineMono.BlackWhitePoint;
            lineMonoBwp.KeepSaturation = false;
            var lineMonoBwpb = lineMonoBwp.BlackPoint;
            lineMonoBwpb.IsAdaptive = false;
            lineMonoBwpb.Value.Value0 = 0;
            var lineMonoBwpw = lineMonoBwp.WhitePoint;
            lineMonoBwpw.IsAdaptive = false;
            lineMonoBwpw.Value.Value0 = 255;
            var lineMonoSbw = lineMono.SnapBlackWhite;
            var lineMonoSbwb = lineMonoSbw.BlackPoint;
            lineMonoSbwb.IsAdaptive = false;
            lineMonoSbwb.Value.Value0 = 0;
            var lineMonoSbww = lineMonoSbw.WhitePoint;
            lineMonoSbww.IsAdaptive = false;
            lineMonoSbww.Value.Value0 = 255;

            // The color chain sets three channels (Value0 to Value2) for every level. Line's black
            // point is fixed and non-adaptive at 22/23/20 with Fraction 15, not colorized. Its
            // white point is fixed at 240 on every channel with Fraction 4 and is colorized.
            var lineColor = line.FilterChainColor;
            var lineColorBwp = lineColor.BlackWhitePoint;
            lineColorBwp.KeepSaturation = false;
            var lineColorBwpb = lineColorBwp.BlackPoint;
            lineColorBwpb.IsAdaptive = false;
            lineColorBwpb.Value.Value0 = 22;
            lineColorBwpb.Value.Value1 = 23;
            lineColorBwpb.Value.Value2 = 20;
            lineColorBwpb.IsColorized = false;
            lineColorBwpb.Fraction = 15;
            var lineColorBwpw = lineColorBwp.WhitePoint;
            lineColorBwpw.IsAdaptive = false;
            lineColorBwpw.Value.Value0 = 240;
            lineColorBwpw.Value.Value1 = 240;
            lineColorBwpw.Value.Value2 = 240;
            lineColorBwpw.IsColorized = true;
            lineColorBwpw.Fraction = 4;
            // InputSaturationLow is 15 for Line and Line/Photo and 0 for Photo. This is the only
            // color-chain value that separates the Photo preset from Line/Photo.
            lineColor.SnapGrey.InputSaturationLow = 15;
            var lineColorSs = lineColor.SharpSmooth;
            // Only Line uses Sharp mode with a single SharpValue of 50 and FilterRadius 100. The
            // other two presets use Adaptive mode with separate sharpen and smooth levels and
            // limits, and radius 140.
            lineColorSs.Mode = LantavoSharpSmoothMode.Sharp;
            lineColorSs.SharpValue = 50;
            lineColorSs.FilterRadius = 100.0;
            // Snap black/white in the color chain is non-adaptive with 0 and 255 on all three
            // channels. This step is the same in every preset.
            var lineColorSbw = lineColor.SnapBlackWhite;
            var lineColorSbwb = lineColorSbw.BlackPoint;
            lineColorSbwb.IsAdaptive = false;
            lineColorSbwb.Value.Value0 = 0;
            lineColorSbwb.Value.Value1 = 0;
            lineColorSbwb.Value.Value2 = 0;
            var lineColorSbww = lineColorSbw.WhitePoint;
            lineColorSbww.IsAdaptive = false;
            lineColorSbww.Value.Value0 = 255;
            lineColorSbww.Value.Value1 = 255;
            lineColorSbww.Value.Value2 = 255;
            // Each preset is fully configured before AddListEntry is called, so the list only ever
            // receives a finished object.
            SystemUserList.AddListEntry(line);
            #endregion
            #region LinePhoto
            var linePhoto = new LantavoScanQualityPreset {
                Id = 2, IsActive = true, TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.LinePhoto }.SetLocalizedDisplayName(nameof(LantavoServerResource.ScanQualityPreset_LinePhoto_Name), "Line/Photo");
            linePhoto.BlackAndWhiteOrGrayMode = LantavoColorMode.Color;
            linePhoto.BlackAndWhiteOrGrayActive = true;
            linePhoto.ColorActive = true;
            linePhoto.ScannerId = -1;
            var linePhotoScaSettings = linePhoto.ScannerSetting;
            // Line/Photo differs from Line in original type Photo, Sharpness 1 and despeckling
            // switched off. It keeps the automatic threshold and background removal.
            linePhotoScaSettings.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.Photo;
            linePhotoScaSettings.AutomaticThresholdMode = true;
            linePhotoScaSettings.Threshold = 9;
            linePhotoScaSettings.Sharpness = 1;
            linePhotoScaSettings.RemoveBackground = true;
            linePhotoScaSettings.Despeckle = false;

            var linePhotoMono = linePhoto.FilterChainMono;
            var linePhotoMonoBwp = linePhotoMono.BlackWhitePoint;
            linePhotoMonoBwp.KeepSaturation = false;
            var linePhotoMonoBwpb = linePhotoMonoBwp.BlackPoint;
            linePhotoMonoBwpb.IsAdaptive = false;
            linePhotoMonoBwpb.Value.Value0 = 0;
            var linePhotoMonoBwpw = linePhotoMonoBwp.WhitePoint;
            linePhotoMonoBwpw.IsAdaptive = false;
            linePhotoMonoBwpw.Value.Value0 = 255;
            var linePhotoMonoSbw = linePhotoMono.SnapBlackWhite;
            var linePhotoMonoSbwb = linePhotoMonoSbw.BlackPoint;
            linePhotoMonoSbwb.IsAdaptive = false;
            linePhotoMonoSbwb.Value.Value0 = 0;
            var linePhotoMonoSbww = linePhotoMonoSbw.WhitePoint;
            linePhotoMonoSbww.IsAdaptive = false;
            linePhotoMonoSbww.Value.Value0 = 255;

            // Unlike Line, this color chain never assigns KeepSaturation, so it keeps whatever
            // value the BlackWhitePoint object already holds.
            var linePhotoColor = linePhoto.FilterChainColor;
            var linePhotoColorBwp = linePhotoColor.BlackWhitePoint;
            var linePhotoColorBwpb = linePhotoColorBwp.BlackPoint;
            // Both black and white points are adaptive here, with Fractions 3 and 8. The 0 and 255
            // channel values are still stored alongside the adaptive flag.
            linePhotoColorBwpb.IsAdaptive = true;
            linePhotoColorBwpb.IsColorized = false;
            linePhotoColorBwpb.Fraction = 3;
            linePhotoColorBwpb.Value.Value0 = 0;
            linePhotoColorBwpb.Value.Value1 = 0;
            linePhotoColorBwpb.Value.Value2 = 0;
            var linePhotoColorBwpw = linePhotoColorBwp.WhitePoint;
            linePhotoColorBwpw.IsAdaptive = true;
            linePhotoColorBwpw.IsColorized = false;
            linePhotoColorBwpw.Fraction = 8;
            linePhotoColorBwpw.Value.Value0 = 255;
            linePhotoColorBwpw.Value.Value1 = 255;
            linePhotoColorBwpw.Value.Value2 = 255;
            // Only Line/Photo and Photo touch GammaAdjust, setting GammaIsCmy with a gamma of 1.0
            // on all three channels. Line leaves the gamma settings as the object already holds
            // them.
            var linePhotoColorGamma = linePhotoColor.GammaAdjust;
            linePhotoColorGamma.GammaIsCmy = true;
            linePhotoColorGamma.Gamma.Value0 = 1.0;
            linePhotoColorGamma.Gamma.Value1 = 1.0;
            linePhotoColorGamma.Gamma.Value2 = 1.0;
            linePhotoColor.SnapGrey.InputSaturationLow = 15;
            var linePhotoColorSs = linePhotoColor.SharpSmooth;
            linePhotoColorSs.Mode = LantavoSharpSmoothMode.Adaptive;
            linePhotoColorSs.AdaptiveSharpLevel = 200.0;
            // The Photo preset repeats these four adaptive values and the radius exactly. Editing
            // them here does not carry over, so both blocks must be changed together to keep the
            // presets alike.
            linePhotoColorSs.AdaptiveSharpLimit = 21.8262349908638;
            linePhotoColorSs.AdaptiveSmoothLevel = -100.0;
            linePhotoColorSs.AdaptiveSmoothLimit = 3.2253583770613505;
            linePhotoColorSs.FilterRadius = 140.0;
            var linePhotoColorSbw = linePhotoColor.SnapBlackWhite;
            var linePhotoColorSbwb = linePhotoColorSbw.BlackPoint;
            linePhotoColorSbwb.IsAdaptive = false;
            linePhotoColorSbwb.Value.Value0 = 0;
            linePhotoColorSbwb.Value.Value1 = 0;
            linePhotoColorSbwb.Value.Value2 = 0;
            var linePhotoColorSbww = linePhotoColorSbw.WhitePoint;
            linePhotoColorSbww.IsAdaptive = false;
            linePhotoColorSbww.Value.Value0 = 255;
            linePhotoColorSbww.Value.Value1 = 255;
            linePhotoColorSbww.Value.Value2 = 255;
            SystemUserList.AddListEntry(linePhoto);
            #endregion
            #region Photo
            // Photo is id 3, the last of the three system presets.
            var photo = new LantavoScanQualityPreset
            {
                Id = 3, IsActive = true, TagType = LantavoTagType.System,
                IconKey = LantavoScanQualityPresetIconKey.Photo
            }.SetLocalizedDisplayName(nameof(LantavoServerResource.ScanQualityPreset_Photo_Name), "Photo");
            photo.BlackAndWhiteOrGrayMode = LantavoColorMode.Color;
            photo.BlackAndWhiteOrGrayActive = true;
            photo.ColorActive = true;
            photo.ScannerId = -1;
            var photoScaSettings = photo.ScannerSetting;
            // Photo uses the Magazine original type and switches off automatic threshold mode,
            // background removal and despeckling. Threshold is still set to 9, the same as in the
            // other presets.
            photoScaSettings.DorrelorScanOriginalType = LantavoDorrelorScanOriginalType.Magazine;
            photoScaSettings.AutomaticThresholdMode = false;
            photoScaSettings.Threshold = 9;
            photoScaSettings.Sharpness = 2;
            photoScaSettings.RemoveBackground = false;
            photoScaSettings.Despeckle = false;

            var photoMono = photo.FilterChainMono;
            var photoMonoBwp = photoMono.BlackWhitePoint;
            photoMonoBwp.KeepSaturation = false;
            var photoMonoBwpb = photoMonoBwp.BlackPoint;
            photoMonoBwpb.IsAdaptive = false;
            photoMonoBwpb.Value.Value0 = 0;
            var photoMonoBwpw = photoMonoBwp.WhitePoint;
            photoMonoBwpw.IsAdaptive = false;
            photoMonoBwpw.Value.Value0 = 255;
            var photoMonoSbw = photoMono.SnapBlackWhite;
            var photoMonoSbwb = photoMonoSbw.BlackPoint;
            photoMonoSbwb.IsAdaptive = false;
            photoMonoSbwb.Value.Value0 = 0;
            var photoMonoSbww = photoMonoSbw.WhitePoint;
            photoMonoSbww.IsAdaptive = false;
            photoMonoSbww.Value.Value0 = 255;

            // From here the color chain copies Line/Photo value for value: adaptive black and
            // white points, neutral gamma, adaptive sharpening and fixed snap levels. The one
            // exception is SnapGrey.
            var photoColor = photo.FilterChainColor;
            var photoColorBwp = photoColor.BlackWhitePoint;
            var photoColorBwpb = photoColorBwp.BlackPoint;
            photoColorBwpb.IsAdaptive = true;
            photoColorBwpb.IsColorized = false;
            photoColorBwpb.Fraction = 3;
            photoColorBwpb.Value.Value0 = 0;
            photoColorBwpb.Value.Value1 = 0;
            photoColorBwpb.Value.Value2 = 0;
            var photoColorBwpw = photoColorBwp.WhitePoint;
            photoColorBwpw.IsAdaptive = true;
            photoColorBwpw.IsColorized = false;
            photoColorBwpw.Fraction = 8;
            photoColorBwpw.Value.Value0 = 255;
            photoColorBwpw.Value.Value1 = 255;
            photoColorBwpw.Value.Value2 = 255;
            var photoColorGamma = photoColor.GammaAdjust;
            photoColorGamma.GammaIsCmy = true;
            photoColorGamma.Gamma.Value0 = 1.0;
            photoColorGamma.Gamma.Value1 = 1.0;
            photoColorGamma.Gamma.Value2 = 1.0;
            // Photo sets InputSaturationLow to 0, where the other two presets use 15.
            photoColor.SnapGrey.InputSaturationLow = 0;
            var photoColorSs = photoColor.SharpSmooth;
            photoColorSs.Mode = LantavoSharpSmoothMode.Adaptive;
            photoColorSs.AdaptiveSharpLevel = 200.0;
            photoColorSs.AdaptiveSharpLimit = 21.8262349908638;
            photoColorSs.AdaptiveSmoothLevel = -100.0;
            photoColorSs.AdaptiveSmoothLimit = 3.2253583770613505;
            photoColorSs.FilterRadius = 140.0;
            var photoColorSbw = photoColor.SnapBlackWhite;
            var photoColorSbwb = photoColorSbw.BlackPoint;
            photoColorSbwb.IsAdaptive = false;
            photoColorSbwb.Value.Value0 = 0;
            photoColorSbwb.Value.Value1 = 0;
            photoColorSbwb.Value.Value2 = 0;
            var photoColorSbww = photoColorSbw.WhitePoint;
            photoColorSbww.IsAdaptive = false;
            photoColorSbww.Value.Value0 = 255;
            photoColorSbww.Value.Value1 = 255;
            photoColorSbww.Value.Value2 = 255;
            // The presets are added in the order Line, Line/Photo, Photo, which matches their ids
            // 1, 2 and 3.
            SystemUserList.AddListEntry(photo);
            #endregion
        }
    }
}
