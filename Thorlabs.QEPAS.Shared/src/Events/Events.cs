using Prism.Events;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.Shared.Events
{
    /// <summary>
    /// Published when the main window closes.
    /// </summary>
    public class AppClosingEvent : PubSubEvent<int>
    {
    }

    /// <summary>
    /// Carries the row of the Ethernet device list that is to be removed.
    /// </summary>
    public class RemoveIPDeviceEvent : PubSubEvent<object>
    {
    }

    /// <summary>
    /// Carries the time indication that the charts' X axes switch to.
    /// </summary>
    public class UpdateTimeIndicationEvent : PubSubEvent<TimeIndication>
    {
    }
}
