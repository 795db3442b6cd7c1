/*
 * Represents a MercuryRt serial request that adjusts a rod calibration, carrying a calibration id
 * and a round/flat sample flag, and is dispatched through MediatR as an IRequest.
 * ToSerializedString writes the message name, id and sample-type token, and
 * TryCreateFromParameters rebuilds an instance from two parsed parameters; both rely on
 * MercuryRtCheckCalibration's sample-type conversions.
 */
using MediatR;
using System;

namespace Utility.Messaging.Protocols.MercuryRt {
    /// <summary>
    /// Serial message  to adjust the length of an ongoing rod calibration.
    /// </summary>
    public class MercuryRtAdjustRodCalibration : IRequest, IMercuryRtNamedMessage {
        internal const string MessageName = "ADJUSTRODCALIB";
        /// <summary>
        /// Two parameters: the calibration id and the sample-type token.
        /// </summary>
        private const int MaxParamCount = 2;

        #region IMercuryRtNamedMessage Implementation
        string IMercuryRtNamedMessage.MessageName => MessageName;
        int IMercuryRtNamedMessage.MaxParamCount => MaxParamCount;
        #endregion

        /// <summary>
        /// Get Calibration ID
        /// </summary>
        public string CalibrationId { get; }

        /// <summary>
        /// Get true for RoundSample, false for FlatSample
        /// </summary>
        public bool IsRoundSampleType { get; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="calibrationId">Calibration ID</param>
        /// <param name="isRoundSampleType">True for RoundSample, false for FlatSample</param>
        public MercuryRtAdjustRodCalibration(string calibrationId, bool isRoundSampleType) {
            CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
            IsRoundSampleType = isRoundSampleType;
        }

        /// <summary>
        /// Sets a placeholder id so CalibrationId is not null; IsRoundSampleType keeps its default
        /// of false.
        /// </summary>
        private MercuryRtAdjustRodCalibration() {
            CalibrationId = "dummy";
        }

        /// <inheritdoc/>
        public override string ToString() {
            return $"Calibration ID = '{CalibrationId}', IsRoundSampleType = '{IsRoundSampleType}'";
        }

        #region Serialization
        internal string ToSerializedString() {
            var sampleTypeStr = MercuryRtCheckCalibration.SampleTypeToStr(IsRoundSampleType);
            // Fields are separated by single spaces, with the message name first.
            return $"{MessageName} {CalibrationId} {sampleTypeStr}";
        }

        /// <summary>
        /// Returns null without an id; if StrToIsRoundSampleType yields null for par1Str, the
        /// sample type defaults to round (true).
        /// </summary>
        internal static MercuryRtAdjustRodCalibration TryCreateFromParameters(string par0Str, string par1Str) {
            if (par0Str == null) {
                return null;
            }
            var calibId = par0Str;
            bool isRoundSampleType = MercuryRtCheckCalibration.StrToIsRoundSampleType(par1Str) ?? true;
            return new MercuryRtAdjustRodCalibration(calibId, isRoundSampleType);
        }
        #endregion
    }
}
