/*
 * Defines the query for the list of slave camera addresses on the bridge, its reply, and the
 * address type that the DynaBridge messages share. The reply is built from pipe-separated address
 * parameters or a single not-found marker, and FromParsedParameters sorts the addresses by Id.
 * DynaBridgeCameraAddress.FromString accepts only text of the form 0x2 followed by one digit,
 * keeping the text as Value and the digit as Id, and equality compares both.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text.RegularExpressions;
    using JetBrains.Annotations;

    public class DynaBridgeGetSlaveList : IXSightMessage<DynaBridgeSlaveListMessage>
    {
        internal const string MessageName = "FSU";

        string IXSightMessage.ToSerializedString()
        {
            return MessageName;
        }
    }

    public class DynaBridgeSlaveListMessage : IXSightMessage
    {
        /// <summary>
        /// The device sends this marker in place of addresses when no slaves are listed, and
        /// serializing an empty list writes it back.
        /// </summary>
        private const string NotFound = "Not found";

        private DynaBridgeSlaveListMessage(IReadOnlyList<DynaBridgeCameraAddress> cameraAddresses)
        {
            this.CameraAddresses = cameraAddresses;
        }

        public IReadOnlyList<DynaBridgeCameraAddress> CameraAddresses { get; }

        public override string ToString()
        {
            if (this.CameraAddresses.Count == 0)
            {
                return "No connected slave devices.";
            }

            // Two addresses, 0x21 and 0x23, render as two lines: 'Slave device ID: 0x21,' then
            // 'Slave device ID: 0x23.'
            return string.Join(",\n", from a in this.CameraAddresses select $"Slave device ID: {a}") + ".";
        }

        [UsedImplicitly]
        internal static DynaBridgeSlaveListMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count < 1)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected at least 1 parameter for reply '{DynaBridgeGetSlaveList.MessageName}', but received {parameters.Count}.");
            }

            // The marker matches case-insensitively, and only when it is the sole parameter; mixed
            // with addresses it would reach FromString and throw.
            if (parameters.Count == 1 && parameters[0].Equals(NotFound, System.StringComparison.OrdinalIgnoreCase))
            {
                return new DynaBridgeSlaveListMessage(Array.Empty<DynaBridgeCameraAddress>());
            }

            // Each parameter is parsed and then ordered by Id, so 0x23|0x21 yields [0x21, 0x23];
            // duplicates are kept.
            return new DynaBridgeSlaveListMessage(parameters.Select(DynaBridgeCameraAddress.FromString).OrderBy(a => a.Id).ToList());
        }

        string IXSightMessage.ToSerializedString()
        {
            if (this.CameraAddresses.Count == 0)
            {
                return $"{DynaBridgeGetSlaveList.MessageName} {NotFound}";
            }

            var parameters = string.Join("|", this.CameraAddresses);
            return $"{DynaBridgeGetSlaveList.MessageName} {parameters}";
        }
    }

    [DataContract]
    public class DynaBridgeCameraAddress : IEquatable<DynaBridgeCameraAddress>
    {
        /// <summary>
        /// The pattern is anchored, so the whole text must be 0x2 plus one digit: 0x27 gives Id 7,
        /// while 0x2 and 0x210 fail.
        /// </summary>
        private static readonly Regex AddressRegex = new Regex(@"^0x2(?<id>\d)$");

        public DynaBridgeCameraAddress(string value, int id)
        {
            this.Value = value;
            this.Id = id;
        }

        [DataMember] public string Value { get; set; }

        [DataMember]
        public int Id { get; set; }

        public override string ToString()
        {
            return this.Value;
        }

        [UsedImplicitly]
        internal static DynaBridgeCameraAddress FromString(string value)
        {
            Match match = AddressRegex.Match(value);

            if (!match.Success)
            {
                throw new ArgumentException($"Value '{value}' does not match expected format.");
            }

            int id = DorriRoIntCodec.Decode(match.Groups["id"].Value);

            return new DynaBridgeCameraAddress(value, id);
        }

        public bool Equals(DynaBridgeCameraAddress other)
        {
            // other != null goes through the overloaded operator, which calls the static
            // object.Equals. That call checks references and nulls first, so this comparison does
            // not recurse.
            return other != null && this.Id == other.Id && this.Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as DynaBridgeCameraAddress);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (this.Id.GetHashCode() * 397) ^ this.Value.GetHashCode();
            }
        }

        public static bool operator ==(DynaBridgeCameraAddress address1, DynaBridgeCameraAddress address2)
        {
            return Equals(address1, address2);
        }

        public static bool operator !=(DynaBridgeCameraAddress address1, DynaBridgeCameraAddress address2)
        {
            return !Equals(address1, address2);
        }
    }
}
