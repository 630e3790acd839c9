namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "nesting" of the scaling and placement view: whether the job nests its pages.
    /// </summary>
    public partial class LantavoNestingRibbonGroup
    {
        /// <summary>
        /// Builds the nesting toggle declared in the XAML.
        /// </summary>
        public LantavoNestingRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
