/*
 * Sets the L0 segment count as an int.
 */
namespace Privenex.Domain.Probes.Reference.Common;

public interface IL0SubdivisionsSettable : IApiSettable
{
    void SetL0SegmentCount(int l0SegmentCount);
}
