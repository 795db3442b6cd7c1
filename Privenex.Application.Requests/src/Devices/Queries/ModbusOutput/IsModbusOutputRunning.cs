/*
 * Parameterless MediatR query answered with a bool telling whether the Modbus output is running.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.ModbusOutput;

public class IsModbusOutputRunning : IRequest<bool>
{
}
