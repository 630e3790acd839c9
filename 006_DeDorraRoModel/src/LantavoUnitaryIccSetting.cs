using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The colour management of several job areas edited as one: a value reads as the value all areas share (null,
    /// or the default for intent and profiles, where they differ); <see cref="Update"/> writes a setting to every area.
    /// </summary>
    public class LantavoUnitaryIccSetting : INotifyPropertyChanged
    {
        private readonly List<LantavoIccSetting> _settings = new List<LantavoIccSetting>();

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
        /// Replaces the settings that are edited; every value may have changed.
        /// </summary>
        public void SetSettings(IEnumerable<LantavoIccSetting> settings)
        {
            this._settings.Clear();
            if (settings != null)
                this._settings.AddRange(settings.Where(x => x != null));
            this.OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Writes every value of the given setting to the settings of all areas.
        /// </summary>
        public void Update(LantavoIccSetting setting)
        {
            if (setting == null)
                throw new ArgumentNullException(nameof(setting));
            foreach (var target in this._settings)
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

        private TValue? Common<TValue>(Func<LantavoIccSetting, TValue?> read) where TValue : struct
        {
            if (this._settings.Count == 0)
                return null;
            var first = read(this._settings[0]);
            return this._settings.Skip(1).All(x => Nullable.Equals(read(x), first)) ? first : null;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged
    }
}
