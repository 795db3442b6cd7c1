/*
 * Minimal read-only line data: a decimal L0 and the reference point count.
 */
namespace Privenex.Domain.Probes.Reference;

public interface IReadOnlyLineLikeProbe
{
    decimal L0 { get; }

    int ReferencePointCount { get; }
}
