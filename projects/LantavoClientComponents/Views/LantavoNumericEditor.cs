using System.Windows;
using System.Windows.Controls;

namespace De.Lantavo.Client.Common.Views
{
    /// <summary>
    /// Text box that edits a number.
    /// </summary>
    public class LantavoNumericEditor : TextBox
    {
        /// <summary>
        /// The value's dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(LantavoNumericEditor), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public double Value
        {
            get { return (double)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }
    }
}
