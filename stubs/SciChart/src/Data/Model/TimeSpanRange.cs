// Stand-in for SciChart's TimeSpanRange (SciChart is not served here): only the members this program
// calls. It touches no WPF type.
using System;

namespace SciChart.Data.Model
{
    /// <summary>
    /// A visible range of an axis of time spans.
    /// </summary>
    public class TimeSpanRange
    {
        public TimeSpanRange(TimeSpan min, TimeSpan max)
        {
            Min = min;
            Max = max;
        }

        public TimeSpan Min { get; set; }

        public TimeSpan Max { get; set; }
    }
}
