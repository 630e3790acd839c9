namespace De.Lantavo.Client.RichClient.Views
{
	using De.DorraRo;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// Interaction logic for LantavoJobCreatorPreviewControl.xaml
	/// </summary>
	public partial class LantavoJobCreatorPreviewControl : UserControl
	{
		#region [routed events]

		/// <summary>
		/// A property used as source for the EnablePlacementOffset value to set.
		/// </summary>
		public static readonly DependencyProperty EnablePlacementOffsetProperty =
			  LantavoXamlTools.RegisterDependencyProperty<LantavoJobCreatorPreviewControl, bool>(x => x.EnablePlacementOffset, false, false);

		#endregion [routed event]

		#region [constructors]

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoJobCreatorPreviewControl"/> class.
		/// </summary>
		public LantavoJobCreatorPreviewControl()
		{
			InitializeComponent();
		}

		#endregion [constructors]

		#region [properties]

		/// <summary>
		/// Gets or sets a value indicating whether automatic Placement Offset is enabled or not.
		/// </summary>
		public bool EnablePlacementOffset
		{
			// Defaults to false, so placement offset is off unless set.
			get { return (bool)GetValue(EnablePlacementOffsetProperty); }
			set { SetValue(EnablePlacementOffsetProperty, value); }
		}

		#endregion [properties]
	}
}
