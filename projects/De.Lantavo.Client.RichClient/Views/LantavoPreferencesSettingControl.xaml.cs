namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "preferences setting" part of the application menu's system settings: the client setting's connections and its overwrite warning.
    /// </summary>
    public partial class LantavoPreferencesSettingControl
    {
        /// <summary>
        /// Builds the connection list and the overwrite warning option declared in the XAML.
        /// </summary>
        public LantavoPreferencesSettingControl()
        {
            InitializeComponent();
        }
    }
}
