// Stand-in for SciChart's chart surface (SciChart is not served here). A renderer is not rebuilt:
// this surface only holds its series, axes and modifiers, as logical children so that their
// bindings see its DataContext, and draws nothing.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace SciChart.Charting.Visuals
{
    /// <summary>
    /// SciChart's surface takes an axis (IAxis) here, but this one accepts any object as the axis,
    /// with no check of its type.
    /// </summary>
    public class SciChartSurface : Control
    {
        public ObservableCollection<object> RenderableSeries { get; } = new ObservableCollection<object>();

        public SciChartSurface()
        {
            RenderableSeries.CollectionChanged += (sender, e) =>
            {
                foreach (var item in e.OldItems ?? new object[0])
                {
                    RemoveLogicalChild(item);
                }
                foreach (var item in e.NewItems ?? new object[0])
                {
                    AddLogicalChild(item);
                }
            };
        }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var surface = (SciChartSurface)d;
            if (e.OldValue != null)
            {
                surface.RemoveLogicalChild(e.OldValue);
            }
            surface.AddLogicalChild(e.NewValue);
        }

        public static readonly DependencyProperty XAxisProperty =
            DependencyProperty.Register(nameof(XAxis), typeof(object), typeof(SciChartSurface),
                new PropertyMetadata(null, OnChildChanged));

        public object XAxis
        {
            get { return GetValue(XAxisProperty); }
            set { SetValue(XAxisProperty, value); }
        }

        public static readonly DependencyProperty YAxisProperty =
            DependencyProperty.Register(nameof(YAxis), typeof(object), typeof(SciChartSurface),
                new PropertyMetadata(null, OnChildChanged));

        public object YAxis
        {
            get { return GetValue(YAxisProperty); }
            set { SetValue(YAxisProperty, value); }
        }

        public static readonly DependencyProperty ChartModifierProperty =
            DependencyProperty.Register(nameof(ChartModifier), typeof(object), typeof(SciChartSurface),
                new PropertyMetadata(null, OnChildChanged));

        public object ChartModifier
        {
            get { return GetValue(ChartModifierProperty); }
            set { SetValue(ChartModifierProperty, value); }
        }
    }
}
