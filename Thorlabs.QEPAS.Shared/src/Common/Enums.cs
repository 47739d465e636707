/*
 * Shared enumerations for desktop alert kinds, flow and pressure units, a three-level
 * Normal/Warning/Error status, and the two ways of showing time.
 */
namespace Thorlabs.QEPAS.Shared.Common
{
    public enum DesktopAlertType
    {
        Disconnect,

        Error
    }

    public enum FlowUnit
    {
        sccm,
        mlpermin
    }

    public enum PressureUnit
    {
        Torr,
        hPa,
        mbar
    }

    public enum Status
    {
        Normal,
        Warning,
        Error
    }

    public enum TimeIndication
    {
        TimeSpan,
        DateTime
    }
}
