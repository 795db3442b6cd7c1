/*
 * Request for the current coordinate system origins as an array of 3D points, scoped to one method
 * by its identifier.
 */
using Privenex.Application.Requests.Common.Requests;
using GalriNor.Types.Geometry;
using MediatR;

namespace Privenex.Application.Requests.Calibration.Queries;

public class GetCurrentCoordinateSystemOrigins3d(string methodId)
    : IMethodSpecificRequest<Point3D[]>, IIsMethodSpecific
{
    public string MethodId { get; } = methodId;
}
