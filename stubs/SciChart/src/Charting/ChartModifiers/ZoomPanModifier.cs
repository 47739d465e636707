// Stand-in for SciChart's zoom and pan modifier (SciChart is not served here): only the member the
// views bind. It holds its direction and acts on nothing.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.ChartModifiers")]

namespace SciChart.Charting.ChartModifiers
{
    public class ZoomPanModifier : FrameworkElement
    {
        public static readonly DependencyProperty XyDirectionProperty =
            DependencyProperty.Register(nameof(XyDirection), typeof(XyDirection), typeof(ZoomPanModifier),
                new PropertyMetadata(XyDirection.XYDirection));

        public XyDirection XyDirection
        {
            get { return (XyDirection)GetValue(XyDirectionProperty); }
            set { SetValue(XyDirectionProperty, value); }
        }
    }
}
