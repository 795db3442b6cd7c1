using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PixConnectInput;

/// <summary>
/// Stores the configuration of a PixConnect image input.
/// If this brings the PixConnect configuration to "valid", the product initializes the engine's
/// image feed-back source.
/// </summary>
public class SavePixConnectInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// A null configuration throws ArgumentNullException here, before the request reaches any
    /// handler.
    /// </summary>
    public SavePixConnectInputConfiguration(PixConnectInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public PixConnectInputConfigurationDto Configuration { get; }

    #endregion Methods
}
