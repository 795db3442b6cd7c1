/*
 * MediatR command with no result that carries a Modbus output configuration, stored without a null
 * check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ModbusOutput;

public class SaveModbusOutputConfiguration(ModbusOutputConfigurationDto configuration) : IRequest
{
    #region Methods

    public ModbusOutputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
