using System;
using System.IO.Ports;
using System.Runtime.Serialization;
using Utility.Messaging.Common;

namespace Utility.Messaging.Serial
{
    /// <summary>
    /// The contract names are the serialized keys, so renaming a property keeps the stored names
    /// compatible.
    /// </summary>
    [DataContract(Name = "SerialPortDotNetComOptions")]
    public class SerialPortOptions : IServerOptions, IClientOptions
    {
        public static string[] GetPortNames() => SerialPort.GetPortNames();

        #region Parameters values

        [DataMember(Name = "PortName", IsRequired = true)]
        public string PortName { get; set; } = string.Empty;

        [DataMember(Name = "BaudRate", IsRequired = true)]
        public int BaudRate { get; set; } = 115200;

        [DataMember(Name = "DataBits", IsRequired = true)]
        public int DataBits { get; set; } = 8;

        /// <summary>
        /// Note that None is neither valid, nor supported, for <see cref="StopBits"/>.
        /// </summary>
        [DataMember(Name = "Parity", IsRequired = true)]
        public Parity Parity { get; set; }

        [DataMember(Name = "StopBits", IsRequired = true)]
        public StopBits StopBits { get; set; } = StopBits.One;

        #endregion
        [DataMember(Name = "Handshake", IsRequired = true)]
        public Handshake Handshake { get; set; }
        #region Construction

        /// <summary>
        /// Can be used for example when the JSON is being serialized and then deserialized.
        /// </summary>
        public SerialPortOptions()
        {
        }

        /// <summary>
        /// Test helper.
        /// </summary>
        public SerialPortOptions(string portName)
        {
            PortName = portName ?? throw new ArgumentNullException(nameof(portName));
        }

        /// <summary>
        /// Deserialization skips field initializers and constructors, so without this the factory
        /// would be null and CreateOpenedPort would throw.
        /// </summary>
        [OnDeserializing]
        // ReSharper disable once UnusedMember.Global, UnusedParameter.Global
        public void OnDeserializing(StreamingContext context)
        {
            // When not using JSON serialization, use the constructor.
            _portFactory = SerialPortFactory.CreateOpenedPort;
        }

        /// <summary>
        /// Allows to specify "external serial port implementations".
        /// </summary>
        public void SetPortFactory(Func<SerialPortOptions, ISerialPort?> factory) => _portFactory = factory;

        #endregion

        #region Private helpers

        // Allows to replace the factory at runtime (for tests, different "external SerialPort implementations".
        // Excluded from JSON deserialization.
        private Func<SerialPortOptions, ISerialPort?>? _portFactory = SerialPortFactory.CreateOpenedPort;

        /// <summary>
        /// Uses whatever factory was set last; the null-forgiving operator relies on it being set
        /// by the initializer, OnDeserializing or SetPortFactory.
        /// </summary>
        public ISerialPort? CreateOpenedPort() => _portFactory!(this);

        #endregion

        public override string ToString()
        {
            return $"({PortName}) BaudRate={BaudRate} DataBits={DataBits} Parity={Parity} Handshake={Handshake} StopBits={StopBits}";
        }
    }
}
