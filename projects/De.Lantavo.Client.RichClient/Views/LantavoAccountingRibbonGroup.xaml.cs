namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Ribbon group "accounting" of the job views: the accounting values of the job.
    /// </summary>
    public partial class LantavoAccountingRibbonGroup
    {
        /// <summary>
        /// Builds the accounting value editors of the job declared in the XAML.
        /// </summary>
        public LantavoAccountingRibbonGroup()
        {
            InitializeComponent();
        }
    }
}
