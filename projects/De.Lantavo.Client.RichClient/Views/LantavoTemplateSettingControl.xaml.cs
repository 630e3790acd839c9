namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "template setting" part of the application menu's system settings: the template type each job type of the active connection starts from.
    /// </summary>
    public partial class LantavoTemplateSettingControl
    {
        /// <summary>
        /// Builds the template type selectors of the active connection declared in the XAML.
        /// </summary>
        public LantavoTemplateSettingControl()
        {
            InitializeComponent();
        }
    }
}
