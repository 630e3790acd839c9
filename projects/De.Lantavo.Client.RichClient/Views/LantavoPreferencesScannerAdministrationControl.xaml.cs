namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "preferences scanner administration" part of the application menu's system settings: the active scanner, its speed, start button, white balance and driver installer.
    /// </summary>
    public partial class LantavoPreferencesScannerAdministrationControl
    {
        /// <summary>
        /// Builds the scanner list, speed, start button option, white balance and driver installer buttons declared in the XAML.
        /// </summary>
        public LantavoPreferencesScannerAdministrationControl()
        {
            InitializeComponent();
        }
    }
}
