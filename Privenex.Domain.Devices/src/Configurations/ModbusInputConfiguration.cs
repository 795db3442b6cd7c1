/*
 * Holds how a Modbus input reads values: connection, device address, first register, value count,
 * data type, byte order and one scale factor per value. Address, start register and count are
 * serialized through private fields. Loaded values therefore go straight into the fields, while
 * assignments in code pass the range checks in the setters. The constructor and OnDeserialized
 * share PostInitialize, which restores a default connection and stretches the factor array to
 * ValueCount.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using FluentModbus;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "ModbusInputConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpClientOptions))]
    public class ModbusInputConfiguration : IInputConfiguration
    {
        private const int MinDeviceAddress = 1;
        /// <summary>
        /// Addresses 1 to 247 are the Modbus unicast range, and the DeviceAddress setter rejects
        /// anything outside it.
        /// </summary>
        private const int MaxDeviceAddress = 247;

        /// <summary>
        /// These fields carry the stored values directly. Their initializers apply only to objects
        /// built in code.
        /// </summary>
        [DataMember(Name = "RegisterStartAddress")]
        private int _registerStartAddress;

        [DataMember(Name = "DeviceAddress")]
        private int _deviceAddress = MinDeviceAddress;

        [DataMember(Name = "ValueCount")]
        private int _valueCount = 1;

        public ModbusInputConfiguration()
        {
            PostInitialize();
        }

        public string Id => "Modbus Input";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "IsActive", IsRequired = false)]
        public bool IsActive { get; set; }

        [DataMember(Name = "ConnectionOptions")]
        public IClientOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "ValueMultiplicationFactors")]
        public double[] ValueMultiplicationFactors { get; set; } = {1.0};

        public int DeviceAddress
        {
            get => _deviceAddress;
            set
            {
                if (value is < MinDeviceAddress or > MaxDeviceAddress)
                    throw new ArgumentOutOfRangeException("value");
                _deviceAddress = value;
            }
        }

        [DataMember(Name = "DataType")]
        public ModbusDataType DataType { get; set; } = ModbusDataType.Int32;

        public int RegisterStartAddress
        {
            get => _registerStartAddress;
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("value");
                _registerStartAddress = value;
            }
        }

        [DataMember(Name = "Endianness")]
        public ModbusEndianness Endianness { get; set; } = ModbusEndianness.BigEndian;

        public int ValueCount
        {
            get => _valueCount;
            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value");
                _valueCount = value;
            }
        }

        [DataMember(Name = "IsByteSwapped", IsRequired = false)]
        public bool IsByteSwapped { get; set; }

        [DataMember(Name = "RegisterType", IsRequired = false)]
        public ModbusRegisterType RegisterType { get; set; }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            ConnectionOptions ??= new SerialPortOptions();
            // Loading leaves this null when the member is absent, because the initializer does not
            // run then.
            ValueMultiplicationFactors ??= new[] {1.0};
            // A short array is replaced by ValueCount copies of its first factor, or of 1.0 if it
            // is empty. For example, {2.5} with ValueCount 3 gives {2.5, 2.5, 2.5}, and {2, 3}
            // with ValueCount 3 gives {2, 2, 2}.
            if (ValueMultiplicationFactors.Length < ValueCount)
                ValueMultiplicationFactors = Enumerable.Repeat(ValueMultiplicationFactors.Length > 0 ? ValueMultiplicationFactors[0] : 1.0, ValueCount).ToArray();
        }
    }
}
