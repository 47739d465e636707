/*
 * Device states, numbered 0 to 5 in the order CH4Wrapper.Status lists.
 */
namespace Thorlabs.QEPAS.CH4.Hardware
{
    public enum HardwareState
    {
        Init,
        Warmup,
        Idle,
        Purge,
        Measure,
        Error,
    }
}
