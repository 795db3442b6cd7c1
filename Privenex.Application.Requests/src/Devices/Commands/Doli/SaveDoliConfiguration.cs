/*
 * MediatR command with no result that carries a Doli configuration, stored without a null check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.Doli;

public class SaveDoliConfiguration(DoliConfigurationDto configuration) : IRequest
{
    #region Methods

    public DoliConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
