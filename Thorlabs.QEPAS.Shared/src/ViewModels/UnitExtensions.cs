using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.Shared.ViewModels
{
    /// <summary>
    /// Display names of the units, and conversion from the device's units (Torr, sccm).
    /// </summary>
    public static class UnitExtensions
    {
        public static string ToDisplayString(this PressureUnit unit)
        {
            return unit.ToString();
        }

        /// <summary>
        /// 760 Torr = 1013.25 hPa = 1013.25 mbar.
        /// </summary>
        public static double GetPressureUnitValuebyTorrUnitValue(this PressureUnit unit, float torr)
        {
            return unit == PressureUnit.Torr ? torr : (double)torr * 101325 / 76000;
        }

        public static string ToDisplayString(this FlowUnit unit)
        {
            return unit == FlowUnit.mlpermin ? "ml/min" : "sccm";
        }

        /// <summary>
        /// One sccm is one ml/min.
        /// </summary>
        public static double GetFlowUnitValuebySccmUnitValue(this FlowUnit unit, float sccm)
        {
            return sccm;
        }
    }
}
