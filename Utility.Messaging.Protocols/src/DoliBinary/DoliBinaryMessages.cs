using MediatR;
using Utility.Messaging.Processors;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.DoliBinary
{
    #region Requests

    /// <summary>
    /// Start measuring (sensor acquisition).
    /// </summary>
    public class DoliBinaryStartMeasuring : IRequest
    {
    }

    /// <summary>
    /// Stop measuring.
    /// </summary>
    public class DoliBinaryStopMeasuring : IRequest
    {
    }

    #endregion
    #region Notifications (and data transfer objects)

    /// <summary>
    /// Contains encoded "real-time" values from the device.
    /// </summary>
    public class DoliBinaryRealTimeValuesNotification : DoliBinaryValues, IBackgroundNotification
    {
    }

    /// <summary>
    /// Contains encoded "computed" values (sent from the device after each computing window).
    /// </summary>
    public class DoliBinaryComputedValuesNotification : DoliBinaryValues, INotification
    {
    }

    #endregion
}
