/*
 * MediatR command that sets how the color scale of one DIC area probe is placed: its orientation
 * and an optional window-relative position.
 */
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeDicAreaScalePlacement : IRequest
{
    public ChangeDicAreaScalePlacement(string probeId, bool isVertical, Point2D? windowRelativePosition)
    {
        ProbeId = probeId;
        IsVertical = isVertical;
        WindowRelativePosition = windowRelativePosition;
    }

    public string ProbeId { get; }

    public bool IsVertical { get; }

    /// <summary>
    /// Nullable, so a caller may send no position at all.
    /// </summary>
    public Point2D? WindowRelativePosition { get; }
}
