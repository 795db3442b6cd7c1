/*
 * Parameterless query whose answer is a nullable Range2D, so it can be null.
 */
using GalriNor.Types;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Cameras.Queries
{
	public class GetThermalCameraMappedRange : IRequest<Range2D?>
	{ }
}
