namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "file settings" of the job views: the output file of the job's working scan setting.
    /// </summary>
    public partial class LantavoFileSettingsRibbonGroup
    {
        /// <summary>
        /// Builds the scan-to-file, multipage, file name, placeholder, destination folder, file type and resolution tools declared in the XAML.
        /// </summary>
        public LantavoFileSettingsRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
