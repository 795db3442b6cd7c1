/*
 * MediatR command with no result whose only data is the RunDevice flag, fixed at construction.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ModbusOutput;

public class ApplyModbusOutputConfiguration(bool runDevice) : IRequest
{
    #region Methods

    public bool RunDevice { get; } = runDevice;

    #endregion Methods
}
