/*
 * Method-specific yes-or-no query about whether the given method can post-process; the id is
 * stored unchecked.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
	public class CanMethodPostProcess : IMethodSpecificRequest<bool>
	{
		public CanMethodPostProcess(string methodId) {
			MethodId = methodId;
		}

		#region Properties

		public string MethodId { get; }

		#endregion

	}
}
