using MediatR;

namespace Privenex.Application.Requests.Devices.Commands.PixConnectInput;

/// <summary>
/// Sets the location and the size of the PixConnect device window.
/// </summary>
/// <param name="left">Desired left in virtual coordinates. Ignored, if the device is embedded.</param>
/// <param name="top">Desired top in virtual coordinates. Ignored, if the device is embedded.</param>
/// <param name="width">Desired width in virtual coordinates. Ignored, if the device is embedded.</param>
/// <param name="height">Desired height in virtual coordinates. Ignored, if the device is embedded.</param>
public class SetPixConnectDeviceWindowPosition(int left, int top, int width, int height) : IRequest
{
    #region Methods

    /// <summary>
    /// Values are stored unchecked, so negative or zero sizes pass through to the handler
    /// unchanged.
    /// </summary>
    public int Left { get; } = left;

    public int Top { get; } = top;

    public int Width { get; } = width;

    public int Height { get; } = height;

    #endregion Methods
}
