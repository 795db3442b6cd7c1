/*
 * Standalone read-only view, not derived from IComputedProbe: time, lower and upper strain
 * thresholds in percent, smoothing window size and a nullable value getter.
 */
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Probes;

public interface IReadOnlyTrackedTransLineProbe
{
    double? TimeStampSeconds { get; }

    double AdvancedValueLowerStrainThresholdPercent { get; }

    double AdvancedValueUpperStrainThresholdPercent { get; }

    int SmoothingWindowSize { get; }

    double? GetCurrentTransLineValueInternal(ComputedValueType valueType, bool ignoreAveraging);
}
