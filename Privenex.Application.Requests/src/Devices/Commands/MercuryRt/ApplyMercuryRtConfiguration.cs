/*
 * MediatR command with no result whose only data is the RunDevice flag.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.MercuryRt;

public class ApplyMercuryRtConfiguration(bool runDevice) : IRequest
{
    #region Methods

    public bool RunDevice { get; } = runDevice;

    #endregion Methods
}
