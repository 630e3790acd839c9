namespace De.Lantavo.Client.RichClient.Views
{
	using De.DorraRo;
	using System.Windows;
	using System.Windows.Controls;

	/// <summary>
	/// A control holding the current display mode.
	/// </summary>
	public class LantavoDisplayModeControl : UserControl
	{
		#region [routed events]

		/// <summary>
		/// A property of current display mode
		/// </summary>
		public static readonly DependencyProperty DisplayModeProperty = LantavoXamlTools.RegisterDependencyProperty<LantavoDisplayModeControl, string>(x => x.DisplayMode, "Unknown");

		#endregion [routed event]

		#region [constructors]

		/// <summary>
		/// Initializes a new instance of the <see cref="LantavoDisplayModeControl"/> class.
		/// </summary>
		public LantavoDisplayModeControl()
		{
		}

		#endregion [constructors]

		#region [properties]

		/// <summary>
		/// Gets or sets the display mode.
		/// </summary>
		public string DisplayMode
		{
			// Defaults to "Unknown" until a mode is set.
			get { return (string)GetValue(DisplayModeProperty); }
			set { SetValue(DisplayModeProperty, value); }
		}

		#endregion [properties]
	}
}
