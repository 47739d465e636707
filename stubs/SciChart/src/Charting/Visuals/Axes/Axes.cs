// Stand-in for SciChart's axes (SciChart is not served here): only the members the views bind.
// They hold their values and draw nothing.
using System.Windows;
using System.Windows.Markup;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Data.Model;

[assembly: XmlnsDefinition("http://schemas.abtsoftware.co.uk/scichart", "SciChart.Charting.Visuals.Axes")]

namespace SciChart.Charting.Visuals.Axes
{
    public abstract class AxisBase : FrameworkElement
    {
        public static readonly DependencyProperty LabelProviderProperty =
            DependencyProperty.Register(nameof(LabelProvider), typeof(ILabelProvider), typeof(AxisBase));

        public ILabelProvider LabelProvider
        {
            get { return (ILabelProvider)GetValue(LabelProviderProperty); }
            set { SetValue(LabelProviderProperty, value); }
        }
    }

    /// <summary>
    /// An axis of time spans whose shown window is VisibleRange.
    /// </summary>
    public class TimeSpanAxis : AxisBase
    {
        public static readonly DependencyProperty VisibleRangeProperty =
            DependencyProperty.Register(nameof(VisibleRange), typeof(TimeSpanRange), typeof(TimeSpanAxis),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public TimeSpanRange VisibleRange
        {
            get { return (TimeSpanRange)GetValue(VisibleRangeProperty); }
            set { SetValue(VisibleRangeProperty, value); }
        }
    }

    public class NumericAxis : AxisBase
    {
    }
}
