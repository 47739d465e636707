/*
 * Labels a time axis as elapsed hh:mm:ss after adding Offset. Hours come from the floored total,
 * so 26 h 5 min 7 s reads 26:05:07 rather than wrapping at a day.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class XAxisLabelProviderTimeSpan : LabelProviderBase
    {
        public TimeSpan Offset { get; set; }

        public override string FormatLabel(IComparable dataValue)
        {
            TimeSpan span = (TimeSpan)dataValue + Offset;
            return string.Format(@"{0:d2}:{1:d2}:{2:d2}", (int)Math.Floor(span.TotalHours), span.Minutes, span.Seconds);
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
