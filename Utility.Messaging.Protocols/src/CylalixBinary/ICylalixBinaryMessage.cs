using System;

namespace Utility.Messaging.Protocols.CylalixBinary
{
    /// <summary>
    /// A binary frame of the protocol that writes itself into the buffer and returns its length.
    /// </summary>
    public interface ICylalixBinaryMessage
    {
        int WriteMessageTo(Span<byte> buffer);
    }

    /// <summary>
    /// The frame kinds CylalixBinaryMessageFactory.ParseHeader tells apart.
    /// </summary>
    public enum CylalixBinaryMessageType
    {
        StartMeasuring,
        StopMeasuring,
        RealTimeValues
    }
}
