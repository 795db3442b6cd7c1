/*
 * Defines the command configuring a pulse trigger: an enable flag, a pulse period in microseconds
 * and a pulse count. It parses from exactly three parameters in that order and serializes them as
 * flag|period|count after the name.
 */
namespace Utility.Messaging.Protocols.DorriRoDevices.DynaBridge
{
    using System;
    using System.Collections.Generic;
    using MediatR;

    public class DynaBridgeSetPulseTrigger : IXSightMessage<Unit>
    {
        internal const string MessageName = "CSP";

        public DynaBridgeSetPulseTrigger(bool enable, int periodUs, int pulseCount)
        {
            // These checks apply only when enabling. With enable true, a period of 500 throws,
            // while 1000 or 1000000 pass; with enable false, any period and count are stored and
            // serialized unchanged.
            if (enable && (periodUs < 1000 || periodUs > 1000000))
            {
                throw new ArgumentOutOfRangeException(nameof(periodUs), periodUs, $"Invalid pulse period '{periodUs}'. Valid range is 1000-1000000 us.");
            }

            // A count of zero is accepted when enabling; only negative values throw.
            if (enable && (pulseCount < 0))
            {
                throw new ArgumentOutOfRangeException(nameof(pulseCount), pulseCount, $"Invalid pulse count '{pulseCount}'. Valid range is 0-4294967294.");
            }

            this.Enable = enable;
            this.PeriodUs = periodUs;
            this.PulseCount = pulseCount;
        }

        public bool Enable { get; }

        public int PeriodUs { get; }

        public int PulseCount { get; }

        internal static DynaBridgeSetPulseTrigger FromParsedParameters(IReadOnlyList<string> parameters)
        {
            if (parameters.Count != 3)
            {
                throw DorriRoStatusCode.Nok.CreateException($"Expected exactly 3 parameters for command '{MessageName}', but received {parameters.Count}.");
            }

            var enable = DorriRoBoolCodec.Decode(parameters[0]);
            var periodUs = DorriRoIntCodec.Decode(parameters[1]);
            var pulseCount = DorriRoIntCodec.Decode(parameters[2]);

            return new DynaBridgeSetPulseTrigger(enable, periodUs, pulseCount);
        }

        string IXSightMessage.ToSerializedString()
        {
            return $"{MessageName} {DorriRoBoolCodec.Encode(this.Enable)}|{this.PeriodUs}|{this.PulseCount}";
        }
    }
}
