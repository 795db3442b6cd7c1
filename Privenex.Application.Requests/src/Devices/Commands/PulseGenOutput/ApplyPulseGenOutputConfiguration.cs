/*
 * MediatR command with no result whose only data is the RunDevice flag, fixed at construction.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PulseGenOutput;

public class ApplyPulseGenOutputConfiguration(bool runDevice) : IRequest
{
    #region Methods

    public bool RunDevice { get; } = runDevice;

    #endregion Methods
}
