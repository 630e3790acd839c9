using De.Lantavo.Client.Common.Views;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The job monitor pane: the jobs of the server's queue (view model: the job monitor).
    /// </summary>
    public partial class LantavoClientJobMonitorControl : LantavoControl
    {
        /// <summary>
        /// Initializes the view.
        /// </summary>
        public LantavoClientJobMonitorControl()
        {
            this.InitializeComponent();
        }
    }
}
