/*
 * Immutable MediatR command with the display settings of one rod-line probe: the scale range mode,
 * custom minimum and maximum, and whether the strain distribution is shown. Its fields match
 * ChangeExtremeLineVisualProperties exactly.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeRodLineVisualProperties : IRequest
{
    public ChangeRodLineVisualProperties(string probeId, MapScaleRangeTypeDto scaleType,
        double customMinValue, double customMaxValue, bool showStrainDistribution)
    {
        ProbeId = probeId;
        ScaleType = scaleType;
        CustomMinValue = customMinValue;
        CustomMaxValue = customMaxValue;
        ShowStrainDistribution = showStrainDistribution;
    }

    public string ProbeId { get; }

    public MapScaleRangeTypeDto ScaleType { get; }

    public double CustomMinValue { get; }

    public double CustomMaxValue { get; }

    public bool ShowStrainDistribution { get; }
}
