/*
 * Holds the settings for the API output: active flag, binary or text mode, whitespace handling,
 * message delimiter, optional image streaming options and a required connection. There is no
 * PostInitialize. Defaults come from initializers on construction, and on load only
 * IgnoreWhiteSpaceMessages is preset, by OnDeserializing.
 */
using System;
using System.Runtime.Serialization;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Privenex.Domain.Devices.Configurations
{
    [DataContract(Name = "PrivenexApiConfiguration", Namespace = ""), Serializable]
    [KnownType(typeof(SerialPortOptions))]
    [KnownType(typeof(Utility.Messaging.Tcp.TcpServerOptions))]
    public class PrivenexApiConfiguration : IOutputConfiguration
    {
        public PrivenexApiConfiguration()
        {
        }

        [DataMember(Name = "IsActive", IsRequired = true)]
        public bool RunOnApplicationStart { get; set; }

        [DataMember(Name = "IsBinary", IsRequired = true)]
        public bool IsBinary { get; set; }

        [DataMember(Name = "IgnoreWhiteSpaceMessages", IsRequired = false)]
        public bool IgnoreWhiteSpaceMessages { get; set; } = true;

        /// <summary>
        /// Unlike the other records, most defaults here come only from initializers, which loading
        /// skips.
        /// </summary>
        [DataMember(Name = "MessageDelimiter", IsRequired = false)]
        public TextMessageDelimiter MessageDelimiter { get; set; }

        /// <summary>
        /// This stays null when it is absent, since nothing here fills it in.
        /// </summary>
        [DataMember(Name = "StreamingOptions", IsRequired = false)]
        public ImageStreamingOptions? StreamingOptions { get; set; }

        /// <summary>
        /// This member is required on load. The KnownType attributes let the stored value be
        /// SerialPortOptions or TcpServerOptions.
        /// </summary>
        [DataMember(Name = "ConnectionOptions", IsRequired = true)]
        public IServerOptions ConnectionOptions { get; set; } = new SerialPortOptions();

        public string Id => "Privenex API";
        public bool PreventSerialization { get; set; }

        [OnDeserializing]
        private void OnDeserializing(StreamingContext context)
        {
            IgnoreWhiteSpaceMessages = true;
        }
    }
}
