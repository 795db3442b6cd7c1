namespace Utility.Messaging.Protocols.DoliBinary
{
    /// <summary>
    /// The one-byte messages; values above DoliBinaryCachedEncoder.MaxUsedByte (the heartbeat) are commands.
    /// </summary>
    public enum DoliBinaryOneByteMessageName : byte
    {
        HeartBeat0 = (byte)'O',
        HeartBeat1 = (byte)'o',
        StartMeasuring0 = (byte)'S',
        StartMeasuring1 = (byte)'s',
        StopMeasuring0 = (byte)'T',
        StopMeasuring1 = (byte)'t'
    }
}
