/*
 * Sets L0 as a decimal, with a point position checker and a value converter supplied by the
 * caller.
 */
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.ValueConverters;

namespace Privenex.Domain.Probes.Reference.Common;

public interface ILengthSettable : IApiSettable
{
    void SetL0(decimal l0, IPointPositionChecker checker, IValueConverter valueConverter);
}
