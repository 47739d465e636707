/*
 * Identifies one of three chart views, numbered 0 to 2.
 */
namespace Thorlabs.QEPAS.CH4.ViewModels
{
    public enum DisplayChart
    {
        GasConditions,
        QepasDigital,
        QepasChart
    }
}
