using Privenex.Application.Requests.Devices.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.Epsilon3590VhrInput;

/// <summary>
/// Stores the configuration of an Epsilon 3590 VHR image input.
/// If this brings the Epsilon 3590 VHR configuration to "valid", the product initializes the engine's image feed-back
/// source.
/// If this brings the Epsilon 3590 VHR configuration back to "invalid", the product clears the engine's external dose
/// rate.
/// </summary>
public class SaveEpsilon3590VhrInputConfiguration(Epsilon3590VhrInputConfigurationDto configuration) : IRequest
{
    #region Methods

    /// <summary>
    /// Unlike the HE controller request, a null configuration is not rejected here.
    /// </summary>
    public Epsilon3590VhrInputConfigurationDto Configuration { get; } = configuration;

    #endregion Methods
}
