/*
 * Labels a time axis whose values are offsets from StartTime as clock times: StartTime plus the
 * value plus Offset, in 24-hour HH:mm:ss.f. A start of 09:59:50 and a value of 12.34 s read
 * 10:00:02.3.
 */
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class XAxisLabelProviderDateTime : LabelProviderBase
    {
        public DateTime StartTime { get; set; }
        public override string FormatLabel(IComparable dataValue)
        {
            TimeSpan span = (TimeSpan)dataValue;
            return (StartTime + span + Offset).ToString(@"HH:mm:ss.f");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }

        public TimeSpan Offset { get; set; } = TimeSpan.Zero;
    }
}
