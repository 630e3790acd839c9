using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// The ViewModel behind the <see cref="View.LantavoRibbonGroupAoi"/>.
    /// , which holds the settings for the aoi-area of the current <see cref="LantavoCopyJob"/>.
    /// </summary>
    public class LantavoRibbonGroupCopyAoiViewModel : LantavoRibbonGroupAoiViewModel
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
        /// Copy jobs and sub-jobs are served by this panel.
        /// </summary>
        private readonly LantavoJobTypes _jobType =
            LantavoJobTypes.Copy | LantavoJobTypes.SubJob;


        #endregion

        #region constructor

        /// <summary>Initializes a new instance of the <see cref="LantavoRibbonGroupCopyAoiViewModel"/> class.</summary>
        public LantavoRibbonGroupCopyAoiViewModel(ILantavoProviders providers)
            : base(providers)
        {

        }

        #endregion
    }
}
