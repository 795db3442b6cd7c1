using System;
using Privenex.Domain.Common;

namespace Privenex.Domain.Methods.Values;

/// <summary>
/// POCO for storing the computed value configuration and properties, does not handle actual computation.
/// </summary>
public class ComputedValueConfig : IGenericEntity<ProbeValueId>
{

    public ComputedValueConfig(ProbeValueId probeValueId)
    {
        // A null ID is rejected because Id serves as the entity key.
        Id = probeValueId ?? throw new ArgumentNullException(nameof(probeValueId));
    }

    public ProbeValueId Id { get; }

    /// <summary>
    /// Optional averaging setup. 0.0 for effectively disabling.
    /// </summary>
    public decimal AveragingSec { get; set; }

    /// <summary>
    /// Optional tare setup. NaN for effectively disabling.
    /// </summary>
    public double TareValue { get; set; }

    /// <summary>
    /// Optional tare setup. False for effectively disabling.
    /// </summary>
    public bool TareAtStart { get; set; }

    /// <summary>
    /// This groups the two tare settings, which are read together. A NaN TareValue disables taring.
    /// </summary>
    public (double TareValue, bool TareAtStart) TareConfig => (TareValue, TareAtStart);

    /// <summary>
    /// Optional threshold for enabling (or manual disabling of) exporting to output devices.
    ///
    /// <see cref="ThresholdConditionType.None"/> (the default) effectively disables this threshold, allowing export only if
    /// <see cref="MethodConfig.OutputDeviceExportingThreshold"/> condition is true.
    /// </summary>
    public decimal ThresholdValue { get; set; }

    /// <summary>
    /// Condition type of <see cref="ThresholdValue"/> to apply. Used together.
    /// </summary>
    public ThresholdConditionType ThresholdCondition { get; set; }

    /// <summary>
    /// The decimal threshold is widened to double for comparison.
    /// </summary>
    public (double ThresholdValue, ThresholdConditionType ThresholdCondition) ThresholdConfig =>
        ((double)ThresholdValue, ThresholdCondition);
}
