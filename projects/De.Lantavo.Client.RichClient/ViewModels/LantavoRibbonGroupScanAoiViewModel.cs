using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// The ViewModel behind the <see cref="View.LantavoRibbonGroupAoi"/>.
    /// , which holds the settings for the aoi-area of the current <see cref="LantavoScanJob"/>.
    /// </summary>
    public class LantavoRibbonGroupScanAoiViewModel : LantavoRibbonGroupAoiViewModel
    {
        #region overrides


        /// <summary>
        /// Gets the <see cref="LantavoJobTypes"/> supported by the ViewModel.
        /// </summary>
        protected override LantavoJobTypes JobType
        {
            get
            {
                return _jobType;
            }
        }
        /// <summary>
        /// Scan jobs and sub-jobs are served by this panel; the copy panel covers copy jobs
        /// instead.
        /// </summary>
        private readonly LantavoJobTypes _jobType = LantavoJobTypes.Scan | LantavoJobTypes.SubJob;


        #endregion

        #region constructor

        /// <summary>Initializes a new instance of the <see cref="LantavoRibbonGroupScanAoiViewModel"/> class.</summary>
        public LantavoRibbonGroupScanAoiViewModel(ILantavoProviders providers)
            : base(providers)
        {

        }

        #endregion
    }
}
