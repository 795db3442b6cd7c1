/*
 * Sets the total length with a point position checker and a value converter, and exposes
 * TotalLengthOffset as a decimal.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Probes.Reference.Common;

public interface ITotalLengthSettable : IApiSettable
{
    decimal TotalLengthOffset { get; }

    void SetTotalLength(decimal length, IPointPositionChecker checker, IValueConverter valueConverter);
}
