/*
 * Selects which transport ConnectionFactory builds: a TCP socket or a serial port.
 */
namespace Utility.Messaging.Common
{
    public enum ConnectionType
    {
        Tcp = 0,
        Serial = 1,
    }
}
