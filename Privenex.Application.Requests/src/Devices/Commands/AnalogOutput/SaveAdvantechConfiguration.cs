/*
 * MediatR command with no result that carries an Advantech analog output configuration, stored
 * without a null check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.AnalogOutput;

public class SaveAdvantechConfiguration(AdvantechAnalogOutputConfigurationDto configuration) : IRequest
{
    #region Methods

    public AdvantechAnalogOutputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
