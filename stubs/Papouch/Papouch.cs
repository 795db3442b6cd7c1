// Stand-in for the Papouch communication library (Spinel protocol, Quido relay boards), which no registry here serves: a machine with no Papouch adapter, so no port opens and no device answers.
using System;

namespace Papouch.Communication
{
    public class CiSerialPort
    {
        public int WriteTimeout { get; set; }

        /// <summary>
        /// Settings look like "provider=SERIAL_PORT;PortName=COM3;BaudRate=115200". No adapter is
        /// present, so opening always fails.
        /// </summary>
        public bool Open(string settings, bool exclusive) => false;

        public bool IsConnected() => false;

        public void Close(bool force)
        {
        }
    }
}

namespace Papouch.Spinel
{
    public enum ResponseACK : byte
    {
        Ok = 0,
        OtherError = 1,
        InstructionCodeMissing = 2,
        InvalidData = 3,
        AccessDenied = 4,
        DeviceError = 5
    }

    public class SpinelDeviceVersion
    {
        public bool Valid { get; set; }
        public string Description { get; set; } = string.Empty;
    }
}

namespace Papouch.Spinel.Spinel97
{
    public struct PacketSpinel97
    {
        public PacketSpinel97(byte inst) : this(inst, Array.Empty<byte>())
        {
        }

        public PacketSpinel97(byte inst, byte[] sdata)
        {
            INST = inst;
            SDATA = sdata ?? Array.Empty<byte>();
        }

        public byte INST { get; set; }
        public byte[] SDATA { get; set; }
    }
}

namespace Papouch.Spinel.Spinel97.Device
{
    using Papouch.Communication;

    public delegate void PacketReceiveHandler(PacketSpinel97 packet);

    /// <summary>
    /// A Spinel 97 device on a port; with the port never open, no command gets an answer.
    /// </summary>
    public abstract class SpinelDevice97
    {
        protected SpinelDevice97(CiSerialPort port, byte address)
        {
            Port = port ?? throw new ArgumentNullException(nameof(port));
            Address = address;
        }

        public CiSerialPort Port { get; }
        public byte Address { get; }

        public event PacketReceiveHandler OnPacketReceive;

        public bool SendAndReceive(ref PacketSpinel97 request, ref PacketSpinel97 response) => false;

        public void StartListen()
        {
        }

        public void StopListen()
        {
        }

        public bool CmdGetInfo(out SpinelDeviceVersion version)
        {
            version = null;
            return false;
        }
    }
}

namespace Papouch.Spinel.Spinel97.Device.Quido
{
    using Papouch.Communication;

    public class Quido : SpinelDevice97
    {
        public Quido(CiSerialPort port, byte address) : base(port, address)
        {
        }

        public bool CmdSetAutoNotify(bool enabled) => false;

        public bool CmdGetOutputs(out bool[] outputs)
        {
            outputs = Array.Empty<bool>();
            return false;
        }

        public bool CmdSetOutput(byte output, bool value, byte timeMs) => false;
    }
}
