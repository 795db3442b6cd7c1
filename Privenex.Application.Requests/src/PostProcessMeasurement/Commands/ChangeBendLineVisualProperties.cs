/*
 * Immutable MediatR command carrying the display settings for one bend-line probe. These settings
 * are the segment value type to color by, the scale range mode with its custom minimum and
 * maximum, a maximum radius and a source-update flag. Every value is fixed in the constructor and
 * exposed only through get-only properties.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeBendLineVisualProperties : IRequest
{
    public ChangeBendLineVisualProperties(string probeId, ColoredSegmentValueTypeDto segmentValueType, MapScaleRangeTypeDto scaleType,
        double customMinValue, double customMaxValue, double maxRadius, bool sourceUpdateNeeded)
    {
        ProbeId = probeId;
        SegmentValueType = segmentValueType;
        ScaleType = scaleType;
        CustomMinValue = customMinValue;
        CustomMaxValue = customMaxValue;
        MaxRadius = maxRadius;
        SourceUpdateNeeded = sourceUpdateNeeded;
    }

    public string ProbeId { get; }

    public ColoredSegmentValueTypeDto SegmentValueType { get; }

    public MapScaleRangeTypeDto ScaleType { get; }

    public double CustomMinValue { get; }

    public double CustomMaxValue { get; }

    public double MaxRadius { get; }

    public bool SourceUpdateNeeded { get; }
}
