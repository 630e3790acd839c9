using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The print tab: the print job's files, adding files and printing (view model: the print job creator).
    /// </summary>
    public partial class LantavoClientPrintJobCreatorControl : LantavoControl
    {
        /// <summary>
        /// Initializes the view.
        /// </summary>
        public LantavoClientPrintJobCreatorControl()
        {
            this.InitializeComponent();
        }
    }
}
