/*
 * Exposes whether edge detection should run at the start.
 */
namespace Privenex.Domain.Probes.Reference.Common;

public interface IEdgeDetectable
{
    bool DetectEdgesAtStart { get; }
}
