using System;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour management of several job areas edited as one: a value reads as the value all areas share (null,
    /// or the default for intent and profiles, where they differ); <see cref="Update"/> writes a setting to every area.
    /// </summary>
    public class LantavoUnitaryIccSetting : LantavoUnitarySettingBase<LantavoIccSetting>
    {
        public LantavoRenderingIntent RenderingIntent
        {
            get { return this.Common(x => (LantavoRenderingIntent?)x.RenderingIntent) ?? default(LantavoRenderingIntent); }
        }

        public int RgbInputProfileId
        {
            get { return this.Common(x => (int?)x.RgbInputProfileId) ?? 0; }
        }

        public int CmykInputProfileId
        {
            get { return this.Common(x => (int?)x.CmykInputProfileId) ?? 0; }
        }

        public bool? RgbUseEmbeddedProfile
        {
            get { return this.Common(x => (bool?)x.RgbUseEmbeddedProfile); }
        }

        public bool? CmykUseEmbeddedProfile
        {
            get { return this.Common(x => (bool?)x.CmykUseEmbeddedProfile); }
        }

        public bool? UseX3Profile
        {
            get { return this.Common(x => (bool?)x.UseX3Profile); }
        }

        public bool? UseFastColor
        {
            get { return this.Common(x => (bool?)x.UseFastColor); }
        }

        public bool? DisableColorManagementForDeviceCmyk
        {
            get { return this.Common(x => (bool?)x.DisableColorManagementForDeviceCmyk); }
        }

        public bool? EnableOverprint
        {
            get { return this.Common(x => (bool?)x.EnableOverprint); }
        }

        /// <summary>
        /// Writes every value of the given setting to the settings of all areas.
        /// </summary>
        public void Update(LantavoIccSetting setting)
        {
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            foreach (var target in this.Settings)
            {
                target.RenderingIntent = setting.RenderingIntent;
                target.RgbInputProfileId = setting.RgbInputProfileId;
                target.RgbUseEmbeddedProfile = setting.RgbUseEmbeddedProfile;
                target.CmykInputProfileId = setting.CmykInputProfileId;
                target.CmykUseEmbeddedProfile = setting.CmykUseEmbeddedProfile;
                target.UseX3Profile = setting.UseX3Profile;
                target.UseFastColor = setting.UseFastColor;
                target.DisableColorManagementForDeviceCmyk = setting.DisableColorManagementForDeviceCmyk;
                target.EnableOverprint = setting.EnableOverprint;
            }

            this.OnPropertyChanged(string.Empty);
        }
    }
}
