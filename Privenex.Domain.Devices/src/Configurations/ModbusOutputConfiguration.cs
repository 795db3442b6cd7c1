/*
 * Holds the Modbus output settings: connection, device address, start register, value count, data
 * type, byte order and one scale factor per value. Address, start register and count are stored
 * through private fields, so loaded values skip the range checks that the setters apply to
 * assignments in code. The constructor and OnDeserialized share PostInitialize, which supplies a
 * default connection and widens the factor array to ValueCount.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using FluentModbus;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "ModbusOutputConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpServerOptions))]
    public class ModbusOutputConfiguration : IOutputConfiguration
    {
        private const int MinDeviceAddress = 1;
        /// <summary>
        /// Addresses 1 to 247 form the Modbus unicast range; the setter throws for values outside
        /// it.
        /// </summary>
        private const int MaxDeviceAddress = 247;

        /// <summary>
        /// These fields are serialized directly, and their initializers apply only to objects built
        /// in code.
        /// </summary>
        [DataMember(Name = "RegisterStartAddress")]
        private int _registerStartAddress;

        [DataMember(Name = "DeviceAddress")]
        private int _deviceAddress = MinDeviceAddress;

        [DataMember(Name = "ValueCount")]
        private int _valueCount = 1;

        public ModbusOutputConfiguration()
        {
            PostInitialize();
        }

        public string Id => "Modbus Output";

        public bool PreventSerialization { get; set; }

        [DataMember(Name = "RunOnApplicationStart")]
        public bool RunOnApplicationStart { get; set; }

        /// <summary>
        /// ConnectionOptions is typed IServerOptions. The KnownType attributes let a loaded value
        /// be SerialPortOptions or TcpServerOptions.
        /// </summary>
        [DataMember(Name = "ConnectionOptions")]
        public IServerOptions? ConnectionOptions { get; set; }

        [DataMember(Name = "ValueMultiplicationFactors")]
        public double[] ValueMultiplicationFactors { get; set; } = {1.0};

        public int DeviceAddress
        {
            get => _deviceAddress;
            set
            {
                if (value < MinDeviceAddress || value > MaxDeviceAddress)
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

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            PostInitialize();
        }

        private void PostInitialize()
        {
            // A missing connection falls back to serial options, and a missing factor array falls
            // back to {1.0}, since loading runs no initializers.
            ConnectionOptions ??= new SerialPortOptions();
            ValueMultiplicationFactors ??= new[] {1.0};
            // For example, {0.5} with ValueCount 4 gives four entries of 0.5. An array at least as
            // long as ValueCount is left as it is.
            if (ValueMultiplicationFactors.Length < ValueCount)
                ValueMultiplicationFactors = Enumerable.Repeat(ValueMultiplicationFactors.Length > 0 ? ValueMultiplicationFactors[0] : 1.0, ValueCount).ToArray();
        }
    }
}
