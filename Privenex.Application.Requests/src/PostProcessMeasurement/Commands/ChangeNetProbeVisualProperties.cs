/*
 * Immutable MediatR command with the display settings of one net probe: the value type its edges
 * are colored by, the scale range mode with custom bounds, and a source-update flag. All values
 * are set once in the constructor and never change afterwards.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeNetProbeVisualProperties : IRequest
{
    public ChangeNetProbeVisualProperties(string probeId, ColoredSegmentValueTypeDto edgeValueType,
        MapScaleRangeTypeDto scaleType, double customMinValue, double customMaxValue, bool sourceUpdateNeeded)
    {
        ProbeId = probeId;
        EdgeValueType = edgeValueType;
        ScaleType = scaleType;
        CustomMinValue = customMinValue;
        CustomMaxValue = customMaxValue;
        SourceUpdateNeeded = sourceUpdateNeeded;
    }

    public string ProbeId { get; }

    public ColoredSegmentValueTypeDto EdgeValueType { get; }

    public MapScaleRangeTypeDto ScaleType { get; }

    public double CustomMinValue { get; }

    public double CustomMaxValue { get; }

    public bool SourceUpdateNeeded { get; }
}
