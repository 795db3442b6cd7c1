using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.ModbusInput;

/// <summary>
/// Stores the configuration of a Modbus image input.
/// If this brings the Modbus configuration to "valid", the product initializes the engine's lighting bar input.
/// If this brings the Modbus configuration back to "invalid", the product clears the engine's lighting bar input.
/// </summary>
public class SaveModbusInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// Throws on null, so a save never arrives without a configuration that could turn the input
    /// valid or invalid.
    /// </summary>
    public SaveModbusInputConfiguration(ModbusInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public ModbusInputConfigurationDto Configuration { get; }

    #endregion Methods
}
