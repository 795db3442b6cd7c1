/*
 * MediatR command with no result that carries a pulse generator output configuration, stored
 * without a null check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PulseGenOutput;

public class SavePulseGenOutputConfiguration(PulseGenOutputConfigurationDto configuration) : IRequest
{
    #region Methods

    public PulseGenOutputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
