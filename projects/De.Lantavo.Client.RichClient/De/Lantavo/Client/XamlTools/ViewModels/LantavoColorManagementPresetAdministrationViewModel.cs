using System;
using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the colour management (ICC) part of a print quality setting; the input profiles are chosen from
    /// the known colour profiles.
    /// </summary>
    public class LantavoColorManagementPresetAdministrationViewModel : LantavoControlViewModel
    {
        private LantavoIccSetting iccSetting = new LantavoIccSetting();

        /// <summary>
        /// Initializes the editor with the source of the colour profiles.
        /// </summary>
        public LantavoColorManagementPresetAdministrationViewModel(ILantavoColorProfileProvider colorProfileProvider)
        {
            this.ColorProfileProvider = colorProfileProvider ?? throw new ArgumentNullException(nameof(colorProfileProvider));
        }

        /// <summary>
        /// Gets the source of the colour profiles to choose from.
        /// </summary>
        public ILantavoColorProfileProvider ColorProfileProvider { get; private set; }

        /// <summary>
        /// Gets or sets the edited ICC setting (a copy).
        /// </summary>
        public LantavoIccSetting IccSetting
        {
            get
            {
                return this.iccSetting;
            }

            set
            {
                this.iccSetting = value ?? new LantavoIccSetting();
                this.RaisePropertyChanged(nameof(this.IccSetting));
            }
        }

        /// <summary>
        /// Takes a copy of the given ICC setting as the edited values.
        /// </summary>
        public void CopyDataFromItemToViewModel(LantavoIccSetting item)
        {
            this.IccSetting = LantavoNewTools.DeepClone(item);
        }

        /// <summary>
        /// Writes the edited values into the given ICC setting.
        /// </summary>
        public void CopyDataFromViewModelToItem(LantavoIccSetting item)
        {
            item.RgbInputProfileId = this.IccSetting.RgbInputProfileId;
            item.RgbUseEmbeddedProfile = this.IccSetting.RgbUseEmbeddedProfile;
            item.UseFastColor = this.IccSetting.UseFastColor;
            item.UseX3Profile = this.IccSetting.UseX3Profile;
            item.CmykInputProfileId = this.IccSetting.CmykInputProfileId;
            item.CmykUseEmbeddedProfile = this.IccSetting.CmykUseEmbeddedProfile;
            item.DisableColorManagementForDeviceCmyk = this.IccSetting.DisableColorManagementForDeviceCmyk;
            item.EnableOverprint = this.IccSetting.EnableOverprint;
            item.RenderingIntent = this.IccSetting.RenderingIntent;
        }
    }
}
