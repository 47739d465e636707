// Stand-in for SciChart's label providers (SciChart is not served here): only the members this
// program calls. They touch no WPF type.
using System;

namespace SciChart.Charting.Visuals.Axes.LabelProviders
{
    /// <summary>
    /// Turns an axis value into the text of its label.
    /// </summary>
    public interface ILabelProvider
    {
        string FormatLabel(IComparable dataValue);

        string FormatCursorLabel(IComparable dataValue);
    }

    public abstract class LabelProviderBase : ILabelProvider
    {
        public abstract string FormatLabel(IComparable dataValue);

        public abstract string FormatCursorLabel(IComparable dataValue);
    }
}
