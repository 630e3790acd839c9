using De.Lantavo.Client.XamlTools.ViewHelpers;
using System.Linq;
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

		/// <summary>
		/// Hands the selected templates to the view model (the list's selection cannot be bound).
		/// </summary>
		private void igdgSelectableItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			((XamlTools.ViewModels.LantavoTemplateAdministrationViewModel)DataContext).BindableSelectedItems = igdgSelectableItems.SelectedItems.Cast<object>().ToArray();
		}
	}
}
