using System;
using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.HeController;

/// <summary>
/// Stores the configuration of an HE controller image input.
/// If this brings the HE controller configuration to "valid", the product initializes the engine's image feed-back
/// source.
/// If this brings the HE controller configuration back to "invalid", the product clears the engine's external dose
/// rate.
/// </summary>
public class SaveHeControllerInputConfiguration : IRequest
{
    #region Constructor

    /// <summary>
    /// Throws on null, so a save never arrives without a configuration that could make the input
    /// valid or invalid.
    /// </summary>
    public SaveHeControllerInputConfiguration(HeControllerInputConfigurationDto configuration) =>
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

    #endregion Constructor

    #region Methods

    public HeControllerInputConfigurationDto Configuration { get; }

    #endregion Methods
}
