/*
 * Adds edge detection options to the start-time edge detection flag.
 */
namespace Privenex.Domain.Probes.Reference.Common;

internal interface IEdgeDetectableWithOptions : IEdgeDetectable
{
	EdgeDetectionOptions EdgeDetection { get; }
}
