using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PixConnectInput;

/// <summary>
/// Renders the PixConnect device in display mode (ONLY end-user feedback) or in engineering mode
/// (full PixConnect user interface).
/// </summary>
public class SetPixConnectDeviceEmbedded : IRequest
{
    #region Constructor

    /// <summary>
    /// True selects display mode, false selects engineering mode with the full PixConnect user
    /// interface.
    /// </summary>
    public SetPixConnectDeviceEmbedded(bool isEmbedded) => IsEmbedded = isEmbedded;

    #endregion Constructor

    #region Methods

    public bool IsEmbedded { get; }

    #endregion Methods
}
