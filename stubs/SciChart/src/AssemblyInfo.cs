// Stand-in for SciChart (not served here): maps its XAML namespace onto the stand-in's classes.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals")]
