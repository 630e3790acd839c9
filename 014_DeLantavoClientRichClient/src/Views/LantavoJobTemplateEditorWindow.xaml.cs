using De.Lantavo.Client.XamlTools.ViewHelpers;
using System.Windows;

namespace De.Lantavo.Client.RichClient.Views
{
	/// <summary>
	/// Interaction logic for LantavoJobTemplateEditorWindow.xaml
	/// </summary>
	public partial class LantavoJobTemplateEditorWindow : Common.Views.LantavoWindow
	{
		#region [constructors]

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoJobTemplateEditorWindow"/> class.
		/// </summary>
		public LantavoJobTemplateEditorWindow()
		{
			// The window is built entirely from its XAML; no code-behind logic beyond loading it.
			InitializeComponent();
		}

		#endregion [constructors]
	}
}
