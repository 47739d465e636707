// Stand-in for SciChart's line series (SciChart is not served here): only the member the views
// bind. It holds its data series and draws nothing.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.RenderableSeries")]

namespace SciChart.Charting.Visuals.RenderableSeries
{
    public class FastLineRenderableSeries : FrameworkElement
    {
        public static readonly DependencyProperty DataSeriesProperty =
            DependencyProperty.Register(nameof(DataSeries), typeof(object), typeof(FastLineRenderableSeries));

        public object DataSeries
        {
            get { return GetValue(DataSeriesProperty); }
            set { SetValue(DataSeriesProperty, value); }
        }
    }
}
