/*
 * Request for one method, named by MethodId, that is answered with a GalriNor
 * IStereoCameraAccessor; the id is not null-checked.
 */
using Privenex.Application.Requests.Common.Requests;
using GalriNor.Types.Calibration.Stereo3D;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateStereoCameraAccessorForMethod : IMethodSpecificRequest<IStereoCameraAccessor>
{
	public CreateStereoCameraAccessorForMethod(string methodId)
	{
		MethodId = methodId;
	}

	public string MethodId { get; }
}
