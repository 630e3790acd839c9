using System;
using System.Collections.Generic;
using System.Linq;

namespace De.DorraRo.Model
{
    /// <summary>
    /// The print quality of several job areas edited as one: a value reads as the value all areas
    /// share (Undefined or None where they differ), and writing a value writes it to every area.
    /// </summary>
    public class LantavoUnitaryPrintQualitySetting : LantavoUnitarySettingBase<LantavoPrintQualitySetting>
    {
        public LantavoUnitaryPrintQualitySetting()
        {
            this.UnitaryIccSetting = new LantavoUnitaryIccSetting();
        }

        public LantavoUnitaryPrintQualitySetting(IEnumerable<LantavoPrintQualitySetting> settings)
            : this()
        {
            this.SetSettings(settings);
        }

        public LantavoColorMode ColorMode
        {
            get { return this.Common(x => x.ColorMode, LantavoColorMode.Undefined); }
            set { this.SetAll(x => x.ColorMode = value); }
        }

        public LantavoColorManagementColorSpace ColorManagementColorSpace
        {
            get { return this.Common(x => x.ColorManagementColorSpace, LantavoColorManagementColorSpace.None); }
            set { this.SetAll(x => x.ColorManagementColorSpace = value); }
        }

        /// <summary>
        /// The colour management of the areas, edited as one (the same object while the areas change).
        /// </summary>
        public LantavoUnitaryIccSetting UnitaryIccSetting { get; private set; }

        /// <summary>
        /// The black filter chain all areas share (null where they differ); setting it gives every area a copy.
        /// </summary>
        public LantavoFilterChain FilterChainBlack
        {
            get { return this.CommonChain(x => x.FilterChainBlack); }
            set { this.SetAll(x => x.FilterChainBlack = LantavoDataContractCloner.Clone(value)); }
        }

        /// <summary>
        /// The gray filter chain all areas share (null where they differ); setting it gives every area a copy.
        /// </summary>
        public LantavoFilterChain FilterChainGray
        {
            get { return this.CommonChain(x => x.FilterChainGray); }
            set { this.SetAll(x => x.FilterChainGray = LantavoDataContractCloner.Clone(value)); }
        }

        /// <summary>
        /// The RGB filter chain all areas share (null where they differ); setting it gives every area a copy.
        /// </summary>
        public LantavoFilterChain FilterChainRgb
        {
            get { return this.CommonChain(x => x.FilterChainRgb); }
            set { this.SetAll(x => x.FilterChainRgb = LantavoDataContractCloner.Clone(value)); }
        }

        /// <summary>
        /// The Lab filter chain all areas share (null where they differ); setting it gives every area a copy.
        /// </summary>
        public LantavoFilterChain FilterChainLab
        {
            get { return this.CommonChain(x => x.FilterChainLab); }
            set { this.SetAll(x => x.FilterChainLab = LantavoDataContractCloner.Clone(value)); }
        }

        /// <summary>
        /// The colour management follows the replaced settings.
        /// </summary>
        protected override void OnSettingsReplaced()
        {
            this.UnitaryIccSetting.SetSettings(this.Settings.Select(x => x.IccSetting));
        }

        private TValue Common<TValue>(Func<LantavoPrintQualitySetting, TValue> read, TValue nonUnitary)
        {
            var values = this.Settings.Select(read).Distinct().ToList();
            return values.Count == 1 ? values[0] : nonUnitary;
        }

        private LantavoFilterChain CommonChain(Func<LantavoPrintQualitySetting, LantavoFilterChain> read)
        {
            var first = this.Settings.Select(read).FirstOrDefault();
            return this.Settings.Skip(1).All(x => read(x).ContentEquals(first)) ? first : null;
        }

        private void SetAll(Action<LantavoPrintQualitySetting> write, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            foreach (var setting in this.Settings)
                write(setting);
            this.OnPropertyChanged(propertyName);
        }
    }
}
