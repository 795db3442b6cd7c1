namespace Privenex.Domain.Devices
{
    /// <summary>
    /// Resolves a registered input device by its name (see <see cref="InputDeviceNames"/>).
    /// </summary>
    public delegate IInputDevice InputDeviceLocator(string name);

    /// <summary>
    /// Resolves a registered output device by its name (see <see cref="OutputDeviceNames"/>).
    /// </summary>
    public delegate IOutputDevice OutputDeviceLocator(string name);
}
