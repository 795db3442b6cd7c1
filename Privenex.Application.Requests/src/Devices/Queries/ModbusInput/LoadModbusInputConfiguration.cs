/*
 * Parameterless MediatR query whose handler returns the Modbus input configuration as a DTO.
 */
using Privenex.Application.Requests.Devices.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.ModbusInput;

public class LoadModbusInputConfiguration : IRequest<ModbusInputConfigurationDto>
{
}
