/*
 * Adds the L0 line count, L0 segment count, total segment count, a stop-when-lost flag and an
 * optional linear strain threshold percent to the line-like data.
 */
namespace Privenex.Domain.Probes.Reference;

public interface IReadOnlyExtremeLineProbe : IReadOnlyLineLikeProbe
{
    int L0LineCount { get; }

    int L0SegmentCount { get; }

    int TotalSegmentCount { get; }

    bool StopTrackingWhenLost { get; }

    decimal? LinearStrainThresholdPercent { get; }
}
