/*
 * Method-specific request answered with an IOpticalCameraAccessor for the given method id; the id
 * is stored unchecked.
 */
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands
{
	public class CreateOpticalCameraAccessorForMethod : IMethodSpecificRequest<IOpticalCameraAccessor>
	{
		public CreateOpticalCameraAccessorForMethod(string methodId) => MethodId = methodId;

		#region Properties

		public string MethodId { get; }

		#endregion
	}
}
