using System;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the output file of a scan (format, compression, document information, PDF security), working on a
    /// copy of the setting for the colour depths the scan delivers.
    /// </summary>
    public class LantavoFileFormatOutputPresetAdministrationViewModel : LantavoControlViewModel
    {
        private LantavoFileFormatOutputSetting setting = new LantavoFileFormatOutputSetting();
        private LantavoColorDepths colorDepths;

        /// <summary>
        /// Gets the edited output setting (a copy).
        /// </summary>
        public LantavoFileFormatOutputSetting Setting
        {
            get { return this.setting; }
        }

        /// <summary>
        /// Gets the colour depths the scan delivers (the compressions that are shown).
        /// </summary>
        public LantavoColorDepths ColorDepths
        {
            get { return this.colorDepths; }
        }

        /// <summary>
        /// Takes the values of the given setting as the edited ones, for the given colour depths.
        /// </summary>
        public void CopyDataToViewModelFromSetting(LantavoFileFormatOutputSetting other, LantavoColorDepths colorDepths)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            this.colorDepths = colorDepths;
            this.setting.PropertyChanged -= this.Setting_PropertyChanged;
            this.setting.UpdateFrom(other);
            this.setting.PropertyChanged += this.Setting_PropertyChanged;
            this.RaisePropertyChanged(nameof(this.ColorDepths));
            this.RaisePropertyChanged(nameof(this.Setting));
        }

        /// <summary>
        /// Writes the edited values into the given setting.
        /// </summary>
        public void CopyDataFromViewModelToSetting(LantavoFileFormatOutputSetting other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            other.UpdateFrom(this.setting);
        }

        private void Setting_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(this.Setting));
        }
    }
}
