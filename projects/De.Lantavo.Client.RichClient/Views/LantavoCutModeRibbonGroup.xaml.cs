namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "cut mode" of the job views: cut mode, cut width and length, and scaling of the selected areas.
    /// </summary>
    public partial class LantavoCutModeRibbonGroup
    {
        /// <summary>
        /// Builds the cut mode selector, the width and length editors, the media length menu and the scaling tools declared in the XAML.
        /// </summary>
        public LantavoCutModeRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
