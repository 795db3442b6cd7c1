/*
 * MediatR command with no result that carries an Advantech analog input configuration to be
 * tested. The value is stored without a null check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogInput;

/// <summary>
/// Accepts the connection and starts measuring.
/// </summary>
public class TestAdvantechAnalogInputConfiguration(AdvantechAnalogInputConfigurationDto configuration)
    : IRequest
{
    #region Methods

    public AdvantechAnalogInputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
