/*
 * Shows chart pressure values unchanged with two decimals for both axis and cursor labels. The
 * cast expects each value to arrive as a double.
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class PressureLabelProviderTorr : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return ((double)dataValue).ToString("f2");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
