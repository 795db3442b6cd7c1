/*
 * MediatR command with no result that carries a MercuryRt configuration, stored without a null
 * check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.MercuryRt;

public class SaveMercuryRtConfiguration(MercuryRtConfigurationDto configuration) : IRequest
{
    #region Methods

    public MercuryRtConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
