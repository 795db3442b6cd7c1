using System;
using System.Collections.Generic;

namespace Privenex.Domain.Devices
{
    /// <summary>
    /// Output device whose channel values can also be queried by a remote client.
    /// </summary>
    [Obsolete]
    public interface IValuesOutputDevice : IOutputDevice
    {
        IEnumerable<double?> GetCurrentChannelValues();

        /// <summary>
        /// The last non-null value of each channel.
        /// </summary>
        IEnumerable<double?> GetLastKnownValues();
    }
}
