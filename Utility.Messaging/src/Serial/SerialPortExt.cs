using System.IO;
using System.IO.Ports;

namespace Utility.Messaging.Serial;

/// <summary>
/// Serial port that also implements ISerialPort, so processors can use it in place of an external
/// port implementation.
/// </summary>
public class SerialPortExt : SerialPort, ISerialPort
{
    /// <summary>
    /// Returns the serial port stream with web socket-like properties to be used by <see cref="Utility.Messaging.Processors.StreamProcessor"/>.
    /// </summary>
    /// <returns>The serial port stream.</returns>
    public Stream CreateWTimeoutStream() => new WTimeoutSerialStream(this);

    #region Explicit/Hidden ISerialPort interface implementation for "external serial port implementations".

    /// <summary>
    /// Explicit members pass straight to SerialPort, so the public SerialPort API stays unchanged.
    /// </summary>
    bool ISerialPort.IsOpen => base.IsOpen;

    string ISerialPort.NewLine
    {
        get => base.NewLine;
        set => base.NewLine = value;
    }

    int ISerialPort.WriteTimeout
    {
        get => base.WriteTimeout;
        set => base.WriteTimeout = value;
    }

    string ISerialPort.ReadLine() => base.ReadLine();

    #endregion
}
