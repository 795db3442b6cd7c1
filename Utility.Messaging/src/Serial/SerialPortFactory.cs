using System;
using System.IO.Ports;

namespace Utility.Messaging.Serial;

public static class SerialPortFactory
{
    /// <summary>
    /// Creates and opens the COM port.
    /// </summary>
    /// <param name="options">The options including the name of the COM port like COM1.</param>
    /// <exception cref="SerialPortIOPortException">COM port can't be created or opened.</exception>
    /// <exception cref="ArgumentException">Any of the options is invalid.</exception>
    public static ISerialPort? CreateOpenedPort(SerialPortOptions options)
    {
        // Checked before any SerialPort is built, so a blank name never reaches Open.
        if (string.IsNullOrWhiteSpace(options.PortName))
        {
            throw new ArgumentException($"{nameof(options.PortName)} must be specified.");
        }

        SerialPortExt?comPort = null;
        try
        {
            // Property setters can throw for out-of-range values; the catch below disposes nothing
            // yet because comPort is still null.
            comPort = new SerialPortExt
            {
                PortName = options.PortName,
                BaudRate = options.BaudRate,
                DataBits = options.DataBits,
                Parity = ParityToDomain(options.Parity),
                Handshake = HandshakeToDomain(options.Handshake),
                StopBits = StopBitsToDomain(options.StopBits),
            };

            comPort.Open();
            // It is possible to reuse the same _comPort, just close it and open it again. But we don't.
            if (!comPort.IsOpen)
            {
                throw new InvalidOperationException("Failed to open COM port: " + comPort.PortName);
            }

            // Potential problems may arise if these calls immediately follow the Open method.
            // Therefore, you must allow enough time to empty the buffer between Write and Read calls.
            comPort.DiscardInBuffer();
            // Drops bytes left over in the driver buffers so the first message is not mixed with
            // stale data.
            comPort.DiscardOutBuffer();
        }
        catch (Exception)
        {
            // Closes a port that opened but failed later, so the port name is not left held.
            comPort?.Dispose();
            throw;
        }

        return comPort;
    }

    /// <summary>
    /// Maps the library's enum onto System.IO.Ports; a value outside the enum throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    private static System.IO.Ports.Parity ParityToDomain(Utility.Messaging.Serial.Parity parity)
    {
        return parity switch
        {
            Utility.Messaging.Serial.Parity.None => System.IO.Ports.Parity.None,
            Utility.Messaging.Serial.Parity.Odd => System.IO.Ports.Parity.Odd,
            Utility.Messaging.Serial.Parity.Even => System.IO.Ports.Parity.Even,
            Utility.Messaging.Serial.Parity.Mark => System.IO.Ports.Parity.Mark,
            Utility.Messaging.Serial.Parity.Space => System.IO.Ports.Parity.Space,
            _ => throw new ArgumentOutOfRangeException(nameof(parity), parity, "Unknown parity."),
        };
    }

    private static System.IO.Ports.StopBits StopBitsToDomain(Utility.Messaging.Serial.StopBits stopBits)
    {
        return stopBits switch
        {
            Utility.Messaging.Serial.StopBits.None => System.IO.Ports.StopBits.None,
            Utility.Messaging.Serial.StopBits.One => System.IO.Ports.StopBits.One,
            Utility.Messaging.Serial.StopBits.Two => System.IO.Ports.StopBits.Two,
            Utility.Messaging.Serial.StopBits.OnePointFive => System.IO.Ports.StopBits.OnePointFive,
            _ => throw new ArgumentOutOfRangeException(nameof(stopBits), stopBits, "Unknown number of stop bits."),
        };
    }

    private static System.IO.Ports.Handshake HandshakeToDomain(Utility.Messaging.Serial.Handshake handshake)
    {
        return handshake switch
        {
            Utility.Messaging.Serial.Handshake.None => System.IO.Ports.Handshake.None,
            Utility.Messaging.Serial.Handshake.XOnXOff => System.IO.Ports.Handshake.XOnXOff,
            Utility.Messaging.Serial.Handshake.RequestToSend => System.IO.Ports.Handshake.RequestToSend,
            Utility.Messaging.Serial.Handshake.RequestToSendXOnXOff => System.IO.Ports.Handshake.RequestToSendXOnXOff,
            _ => throw new ArgumentOutOfRangeException(nameof(handshake), handshake, "Unknown handshake."),
        };
    }
}
