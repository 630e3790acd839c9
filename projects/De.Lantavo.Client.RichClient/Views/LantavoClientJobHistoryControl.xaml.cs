using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The job history pane: the jobs of the server's queue (view model: the job history).
    /// </summary>
    public partial class LantavoClientJobHistoryControl : LantavoControl
    {
        /// <summary>
        /// Initializes the view.
        /// </summary>
        public LantavoClientJobHistoryControl()
        {
            this.InitializeComponent();
        }
    }
}
