/*
 * Formats chart pressure values in Torr as mbar, which equals hPa. It uses the factor
 * 101325/76000, rounds to one decimal and shows two, so 10 Torr reads "13.30".
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;

using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class PressureLabelProviderMbar : LabelProviderBase
    {
        public override string FormatLabel(IComparable dataValue)
        {
            return Math.Round((double)dataValue * 101325 / 76000, 1).ToString("f2");
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            return FormatLabel(dataValue);
        }
    }
}
