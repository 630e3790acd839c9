// Stand-in for the Infragistics WPF dock manager, written from the WPF client's views.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://infragistics.com/DockManager", "Infragistics.Windows.DockManager")]
[assembly: XmlnsDefinition("http://infragistics.com/DockManager", "Infragistics.Windows.DockManager.Events")]
[assembly: XmlnsPrefix("http://infragistics.com/DockManager", "igDock")]
