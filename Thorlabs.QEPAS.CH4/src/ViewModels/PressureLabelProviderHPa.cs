/*
 * Formats chart pressure values in Torr as hPa. 101325/76000 is hPa per Torr; the result is
 * rounded to one decimal and shown with two, so 10 Torr reads "13.30".
 */
using SciChart.Charting.Visuals.Axes.LabelProviders;
using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public class PressureLabelProviderHPa : LabelProviderBase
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
