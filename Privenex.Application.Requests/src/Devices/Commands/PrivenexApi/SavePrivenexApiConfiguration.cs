/*
 * MediatR command with no result that carries a PrivenexApiConfigurationDto. The constructor
 * stores it with no null check, so Configuration may be null.
 */
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PrivenexApi;

public class SavePrivenexApiConfiguration : IRequest
{
    #region Constructor

    public SavePrivenexApiConfiguration(PrivenexApiConfigurationDto configuration) => Configuration = configuration;

    #endregion Constructor

    #region Methods

    public PrivenexApiConfigurationDto Configuration { get; }

    #endregion Methods
}
