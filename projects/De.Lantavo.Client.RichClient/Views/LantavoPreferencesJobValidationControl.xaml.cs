namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// The "preferences job validation" part of the application menu's system settings: the job validation warnings the client setting suppresses.
    /// </summary>
    public partial class LantavoPreferencesJobValidationControl
    {
        /// <summary>
        /// Builds the job validation warning options declared in the XAML.
        /// </summary>
        public LantavoPreferencesJobValidationControl()
        {
            InitializeComponent();
        }
    }
}
