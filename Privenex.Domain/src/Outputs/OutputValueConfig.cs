/*
 * Links one probe value to one device channel, with an optional value range and increment size,
 * and is serialized as a data contract keyed by the channel id.
 */
using System;
using System.Runtime.Serialization;
using Privenex.Domain.Common;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Outputs
{
    [DataContract(Name = "OutputValueConfig", Namespace = "")]
    public class OutputValueConfig : IGenericEntity<DeviceChannelId>
    {
        [DataMember(Name = "DeviceChannelId", IsRequired = true)]
        public DeviceChannelId Id { get; private set; }

        [DataMember(Name = "ProbeValueId", IsRequired = true)]
        public ProbeValueId ProbeValueId { get; private set; }

        /// <summary>
        /// Required means the element must be present when deserialized, though its value may still
        /// be null.
        /// </summary>
        [DataMember(Name = "MinValue", IsRequired = true)]
        public decimal? MinValue { get; set; }

        [DataMember(Name = "MaxValue", IsRequired = true)]
        public decimal? MaxValue { get; set; }

        [DataMember(Name = "IncrementSize", IsRequired = false)]
        public double? IncrementSize { get; set; }

        public OutputValueConfig(ProbeValueId probeValueId, DeviceChannelId deviceChannelId)
        {
            // Both ids must be non-null; the channel id serves as the entity Id.
            ProbeValueId = probeValueId ?? throw new ArgumentNullException(nameof(probeValueId));
            Id = deviceChannelId ?? throw new ArgumentNullException(nameof(deviceChannelId));
        }
    }
}
