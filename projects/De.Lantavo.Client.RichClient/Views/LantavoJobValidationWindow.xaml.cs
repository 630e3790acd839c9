using System.Windows;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Asks the user whether a job that did not pass its validation is submitted anyway.
    /// </summary>
    public partial class LantavoJobValidationWindow : Window
    {
        /// <summary>
        /// Initializes the window.
        /// </summary>
        public LantavoJobValidationWindow()
        {
            this.InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
