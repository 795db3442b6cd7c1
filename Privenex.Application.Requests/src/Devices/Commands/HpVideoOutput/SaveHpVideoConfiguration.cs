/*
 * MediatR command with no result that carries an HP video configuration, stored without a null
 * check.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.HpVideoOutput;

public class SaveHpVideoConfiguration(HpVideoConfigurationDto hpVideoConfigurationDto) : IRequest
{
    #region Methods

    public HpVideoConfigurationDto HpVideoConfigurationDto { get; } = hpVideoConfigurationDto;

    #endregion Methods
}
