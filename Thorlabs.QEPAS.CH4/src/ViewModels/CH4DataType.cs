using System;

namespace Thorlabs.QEPAS.CH4.ViewModels
{
    /// <summary>
    /// Band the Data type with the index. the Data to be the 
    /// (in,gas,x(time)) : 1:1:n
    /// (in,gas,r) : 1:1:n
    /// (in,gas,wlms) : 1:1:n
    /// </summary>
    public enum CH4DataType
    {
        Data,
        PeakTrackerBreaker,
        LaserSettleDownBreaker,
    }

    /// <summary>
    /// Pairs an index with its CH4DataType. Because it is a struct, it is copied on assignment, so
    /// changing a copy leaves the original as it was.
    /// </summary>
    public struct DataTypeCH4
    {
        public int Index;
        public CH4DataType DataType;
    }
}
