using De.DorraRo;
using De.DorraRo.Model;

namespace De.Lantavo.Client.RichClient.ViewModels
{
    /// <summary>
    /// View model to handle the "Print" ribbon-group.
    /// </summary>
    public class LantavoRibbonGroupPrintAoiViewModel : LantavoRibbonGroupAoiViewModel
    {
        /// <summary>
        /// Gets the job type.
        /// </summary>
        protected override LantavoJobTypes JobType
        {
            // The value is fixed per instance, so this group always reports the print job type and
            // never changes it after construction.
            get
            {
                // Field initializers run before the base constructor, so _jobType already holds
                // AOI_PRINT even if the base class reads JobType during its own construction.
                return _jobType;
            }
        }

        /// <summary>
        /// Job type of current AOI application.
        /// </summary>
        private readonly LantavoJobTypes _jobType = LantavoJobTypes.AOI_PRINT;

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoRibbonGroupPrintAoiViewModel"/>
        /// </summary>
        /// <param name="providers">The providers.</param>
        public LantavoRibbonGroupPrintAoiViewModel(ILantavoProviders providers)
            : base(providers)
        {
        }

        #endregion

    }
}
