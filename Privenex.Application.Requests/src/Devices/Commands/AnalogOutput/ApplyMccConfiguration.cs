/*
 * MediatR command with no result whose only data is the RunDevice flag.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogOutput;

public class ApplyMccConfiguration(bool runDevice) : IRequest
{
    #region Methods

    public bool RunDevice { get; } = runDevice;

    #endregion Methods
}
