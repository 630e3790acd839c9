using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace De.Lantavo.Client.RichClient.Views
{
    /// <summary>
    /// Control for a pane with the BW post processing filters.
    /// </summary>
    public partial class LantavoFilterBwPostProcessingPaneControl
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="LantavoFilterBwPostProcessingPaneControl"/> class.
        /// </summary>
        public LantavoFilterBwPostProcessingPaneControl()
        {
            // The pane has no code-behind logic; all filter settings are defined in markup.
            InitializeComponent();
        }

        #endregion
    }
}
