using System;
using System.Globalization;
using System.Xml.Serialization;
using De.DorraRo;
using De.DorraRo.Exceptions;
using De.DorraRo.Model;
using Ninject;

namespace De.Lantavo.Server
{
    /// <summary>
    /// Provides an <see cref="LantavoScalingPlacementPreset"/> cache.
    /// </summary>
    public class LantavoScalingPlacementPresetManager : LantavoPresetManager<LantavoScalingPlacementPreset>
    {
        private readonly ILantavoScaleFactorsProvider _scaleFactorsProvider;
        /// <summary>
        /// Creates an instance of type <see cref="LantavoScalingPlacementPresetManager"/>.
        /// </summary>
        /// <param name="sessionManager">
        /// A <see cref="ILantavoSessionManager"/> instance used to notify all other clients of new
        /// or removed users.
        /// </param>
        /// <param name="settingManager">
        /// A <see cref="ILantavoSettingManager"/> instance providing the server settings.
        /// </param>
        /// <param name="scaleFactorsProvider">
        /// The provider of scale factors.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="sessionManager"/> is <see langword="null"/> or if
        /// <paramref name="settingManager"/> is <see langword="null"/> or if
        /// <paramref name="scaleFactorsProvider"/> is <see langword="null"/>.
        /// </exception>
        [Inject]
        public LantavoScalingPlacementPresetManager(ILantavoSessionManager sessionManager, ILantavoSettingManager settingManager, ILantavoScaleFactorsProvider scaleFactorsProvider) : base(LantavoChanges.ScalingPlacement, "scaling_placement_presets.xml", sessionManager, settingManager, true, null, true)
        {
            if (scaleFactorsProvider == null) {
                throw new ArgumentNullException(nameof(scaleFactorsProvider));
            }
            _scaleFactorsProvider = scaleFactorsProvider;
        }
        /// <summary>
        /// Initializes all system lists.
        /// </summary>
        protected override void InitSystemList()
        {
            // Entries are added straight to SystemUserList, so it must exist before this runs.
            if (SystemUserList == null) {
                throw new InvalidOperationException("{0} not yet created".ExceptionFormat(nameof(SystemUserList)));
            }

            // Ids are given out in the order the provider lists the factors, starting at 1, so
            // reordering the factors changes which id a factor gets.
            var id = 1;
            foreach (var factor in _scaleFactorsProvider.ScaleFactors) {
                // The percent format multiplies by 100 and shows at most one decimal, so a factor
                // of 0.5 displays as "50 %" and 1.25 as "125 %".
                var entry = new LantavoScalingPlacementPreset { Id = id++, LocalizationKey = null,
                    DisplayName = string.Format(CultureInfo.InvariantCulture, "{0:##0.# %}", factor), IsActive = true, TagType = LantavoTagType.System,
                };
                // Every system preset scales by percent and anchors at the upper left, cropped on
                // printer margins; only the factor differs between entries.
                entry.Setting.ScalingSetting.ScaleBy = LantavoScaleBy.Percent;
                entry.Setting.ScalingSetting.Factor = factor;
                entry.Setting.PlacementSetting.PlacementMode = LantavoPlacementMode.Anchored;
                entry.Setting.PlacementSetting.AnchorRoll = LantavoAnchorRoll.UpperLeft;
                entry.Setting.PlacementSetting.DoCropOnPrinterMargins = true;
                SystemUserList.AddListEntry(entry);
            }
        }
    }
}
