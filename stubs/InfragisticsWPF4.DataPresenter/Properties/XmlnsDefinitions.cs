// Stand-in for the Infragistics WPF data grid (DataPresenter), written from the WPF client's views.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter")]
[assembly: XmlnsDefinition("http://infragistics.com/DataPresenter", "Infragistics.Windows.DataPresenter.Events")]
[assembly: XmlnsPrefix("http://infragistics.com/DataPresenter", "igDP")]
