// Stand-in for Telerik UI for WPF (not served here): maps its XAML namespace onto the stand-in's
// classes.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]
