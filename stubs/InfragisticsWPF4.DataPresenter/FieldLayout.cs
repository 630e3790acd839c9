// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
namespace Infragistics.Windows.DataPresenter
{
    using System.Windows;

    /// <summary>
    /// The layout of the fields of one kind of record, chosen by its <see cref="Key"/>.
    /// </summary>
    public class FieldLayout : DependencyObject
    {
        public static readonly DependencyProperty KeyProperty =
            DependencyProperty.Register(nameof(Key), typeof(object), typeof(FieldLayout));

        public object Key
        {
            get { return this.GetValue(KeyProperty); }
            set { this.SetValue(KeyProperty, value); }
        }
    }
}
