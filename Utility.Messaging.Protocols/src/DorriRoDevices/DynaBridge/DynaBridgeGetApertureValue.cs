/*
 * Defines the aperture query for one camera address and its reply, which carries the current
 * aperture with the minimum and maximum the device reports. The reply is rebuilt from four
 * pipe-separated integers and written back in the same order, so parsing and serializing
 * round-trip.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;
    using System.Collections.Generic;

    public class DynaBridgeGetApertureValue : IXSightMessage<DynaBridgeApertureValueMessage>
    {
        internal const string MessageName = "GAV";

        public DynaBridgeGetApertureValue(DynaBridgeCameraAddress cameraAddress)
        {
            this.CameraAddress = cameraAddress;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        internal static DynaBridgeGetApertureValue FromParsedParameter(string parameter)
        {
            return new DynaBridgeGetApertureValue(DynaBridgeCameraAddress.FromString(parameter));
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {this.CameraAddress}";
        }
    }

    public class DynaBridgeApertureValueMessage : IXSightMessage
    {
        private DynaBridgeApertureValueMessage(DynaBridgeCameraAddress cameraAddress, int currentValue, int min, int max)
        {
            // Both bounds are inclusive: with min 0 and max 10, a current value of 10 passes and
            // 11 throws. Parsing goes through this constructor, so an out-of-range reply surfaces
            // as ArgumentOutOfRangeException, not as the Nok status exception used for a wrong
            // parameter count.
            if (currentValue < min || currentValue > max)
            {
                throw new ArgumentOutOfRangeException(nameof(currentValue), currentValue, $"Invalid aperture value '{currentValue}'. Valid range is {min}-{max}.");
            }

            this.CameraAddress = cameraAddress;
            this.CurrentValue = currentValue;
            this.Min = min;
            this.Max = max;
        }

        public DynaBridgeCameraAddress CameraAddress { get; }

        public int CurrentValue { get; }

        public int Min { get; }

        public int Max { get; }

        internal static DynaBridgeApertureValueMessage FromParsedParameters(IReadOnlyList<string> parameters)
        {
            // The order is address, current, min, max, and all three integers are decoded before
            // the constructor's range check runs.
            if (parameters.Count != 4)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 4 parameters for reply '{DynaBridgeGetApertureValue.MessageName}', but received {parameters.Count}.");
            }

            var cameraAddress = DynaBridgeCameraAddress.FromString(parameters[0]);
            var currentValue = DorriRoIntCodec.Decode(parameters[1]);
            var min = DorriRoIntCodec.Decode(parameters[2]);
            var max = DorriRoIntCodec.Decode(parameters[3]);

            return new DynaBridgeApertureValueMessage(cameraAddress, currentValue, min, max);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{DynaBridgeGetApertureValue.MessageName} {this.CameraAddress}|{this.CurrentValue}|{this.Min}|{this.Max}";
        }
    }
}
