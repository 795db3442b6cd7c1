/*
 * Method-specific command to revert a method, with a flag choosing between the 3D and 2D variants.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands
{
	public class RevertMethod : IMethodSpecificRequest
	{
		public RevertMethod(string methodId, bool is3D)
		{
			MethodId = methodId;
			Is3D = is3D;
		}

		#region Properties

		public string MethodId { get; }

		public bool Is3D { get; }

		#endregion
	}
}
