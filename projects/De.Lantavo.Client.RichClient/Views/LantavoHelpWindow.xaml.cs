using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using De.DorraRo.Localization;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Interaktionslogik für LantavoHelpWindow.xaml
    /// </summary>
    public partial class LantavoHelpWindow
    {
        #region Construction

        public LantavoHelpWindow()
        {
            InitializeComponent();

            // The version shown is the entry assembly's, i.e. the running application, not this
            // library.
            txtVersion.Text = LantavoLocalizationExtensions.GetLocalizedStringForFormatKey(LantavoLocalization.CurrentCulture.Culture, "_MessageBox_IPVersion_Info", new object[] { Assembly.GetEntryAssembly().GetName().Version });
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs, when a link is activated to open a new web site.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link in the shell's default handler; the window itself never navigates.
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Occurs, when a ok button is clicked.
        /// </summary>
        /// <param name="sender">Caller.</param>
        /// <param name="e">Arguments.</param>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion
    }
}
