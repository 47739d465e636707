/*
 * Defines the three outcomes a desktop alert can report, each with a fixed numeric value.
 */
namespace Thorlabs.QEPAS.Shared.Controls
{
    public enum DesktopAlertResult
    {
        Cancel = 0,
        Ok = 1,
        None = 2
    }
}
