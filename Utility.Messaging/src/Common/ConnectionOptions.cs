namespace Utility.Messaging.Common
{
    /// <summary>
    /// Where a client connects to: TcpClientOptions or SerialPortOptions.
    /// </summary>
    public interface IClientOptions
    {
    }

    /// <summary>
    /// Where a server listens: TcpServerOptions or SerialPortOptions.
    /// </summary>
    public interface IServerOptions
    {
    }
}
