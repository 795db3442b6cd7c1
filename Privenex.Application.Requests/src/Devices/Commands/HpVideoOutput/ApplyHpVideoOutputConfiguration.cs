using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.HpVideoOutput
{
    /// <summary>
    /// Applies the configuration of a HighPerfomanceVideoDevice to an existing device.
    /// </summary>
    public class ApplyHpVideoOutputConfiguration(bool runDevice) : IRequest
    {
        #region Methods

        /// <summary>
        /// Indicates, whether the device should be started after it was configured
        /// </summary>
        public bool RunDevice { get; } = runDevice;

        #endregion Methods
    }
}
