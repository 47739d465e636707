/*
 * Bundles what a save-data request needs: a device, an all-data flag and two time-span bounds.
 */
using System;
using Thorlabs.QEPAS.Shared.Device;

namespace Thorlabs.QEPAS.Shared.Events
{
    public struct SaveDataParameter
    {
        public IDevice device;
        public bool isSaveAllData;
        public TimeSpan timeSpanRangeMin;
        public TimeSpan timeSpanRangeMax;
    }
}
