namespace Thorlabs.QEPAS.CH4.ViewModels
{
    /// <summary>
    /// The values are positions 0 to 4, not seconds. The intervals exist only in the comments, so
    /// map each value explicitly rather than casting it.
    /// </summary>
    public enum UpdateRate
    {
        OneSec,//Update every 1 seconds
        OneSecWithAverage,//update every 1 seconds with average 3
        TenSec, //Update every 10 seconds
        ThirtySec, //Update every 30 seconds
        HundredSec //Update every 100 seconds
    }
}
