/*
 * MediatR command with no result that carries a digital output configuration, stored without a
 * null check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.DigitalOutput;

public class SaveDigitalOutputConfiguration(DigitalOutputConfigurationDto configuration) : IRequest
{
    #region Methods

    public DigitalOutputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
