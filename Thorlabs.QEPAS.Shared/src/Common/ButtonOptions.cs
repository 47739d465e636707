/*
 * Choices of dialog buttons to show: OK with Cancel, only one of them, or none.
 */
namespace Thorlabs.QEPAS.Shared.Common
{
    public enum ButtonOptions
    {
        OkCancel,
        Ok,
        Cancel,
        None
    }
}
