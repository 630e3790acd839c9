using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.XamlTools.ViewModels
{
    /// <summary>
    /// Editor of the black (monochrome) filter chain and of the scanner's monochrome options.
    /// </summary>
    public class LantavoFilterBlackPresetAdministrationViewModel : LantavoFilterPresetAdministrationViewModelBase
    {
        private LantavoScannerSpecificSetting scannerSetting = new LantavoScannerSpecificSetting();

        /// <summary>
        /// Gets or sets the edited monochrome scanner options (a copy).
        /// </summary>
        public LantavoScannerSpecificSetting ScannerSetting
        {
            get
            {
                return this.scannerSetting;
            }

            set
            {
                this.scannerSetting = value ?? new LantavoScannerSpecificSetting();
                this.RaisePropertyChanged(nameof(this.ScannerSetting));
            }
        }

        /// <summary>
        /// Takes a copy of the given scanner options as the edited values.
        /// </summary>
        public void CopyDataFromItemToViewModel(LantavoScannerSpecificSetting item)
        {
            this.ScannerSetting = LantavoNewTools.DeepClone(item);
        }

        /// <summary>
        /// Writes the edited scanner options into the given setting.
        /// </summary>
        public void CopyDataFromViewModelToItem(LantavoScannerSpecificSetting item)
        {
            item.AutomaticThresholdMode = this.ScannerSetting.AutomaticThresholdMode;
            item.RemoveBackground = this.ScannerSetting.RemoveBackground;
            item.Despeckle = this.ScannerSetting.Despeckle;
            item.Sharpness = this.ScannerSetting.Sharpness;
            item.ReadKind = this.ScannerSetting.ReadKind;
            item.Threshold = this.ScannerSetting.Threshold;
            item.Contrast = this.ScannerSetting.Contrast;
            item.DorrelorScanOriginalType = this.ScannerSetting.DorrelorScanOriginalType;
        }
    }
}
