/*
 * Method-specific request carrying two camera pixel points, Pt0 and PtX, that define the method's
 * 2D coordinate system. Neither the method ID nor the points are checked.
 */
using Privenex.Application.Requests.Common.Requests;

using GalriNor.Types.Calibration;

using MediatR;

namespace Privenex.Application.Requests.Measurement.Commands;

public class UpdateCoordinateSystem2D : IMethodSpecificRequest
{
	public UpdateCoordinateSystem2D(string methodId, CameraPointPx pt0, CameraPointPx ptX)
	{
		MethodId = methodId;
		Pt0 = pt0;
		PtX = ptX;
	}

	public string MethodId { get; }
	public CameraPointPx Pt0 { get; }
	public CameraPointPx PtX { get; }
}
