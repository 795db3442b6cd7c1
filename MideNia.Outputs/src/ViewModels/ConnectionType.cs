namespace MideNia.Outputs.ViewModels
{
    /// <summary>
    /// How a device configuration connects: its serial port or its TCP/IP options.
    /// </summary>
    public enum ConnectionType
    {
        ComPort,
        TcpIp
    }
}
