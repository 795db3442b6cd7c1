/*
 * Parameterless MediatR query whose handler returns the Modbus output configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.ModbusOutput;

public class LoadModbusOutputConfiguration : IRequest<ModbusOutputConfigurationDto>
{
}
