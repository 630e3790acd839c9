// Stand-in for the Infragistics WPF ribbon, written from the WPF client's views.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon.Events")]
[assembly: XmlnsPrefix("http://infragistics.com/Ribbon", "igRibbon")]
