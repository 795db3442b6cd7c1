/*
 * Request for one method, named by MethodId, that is answered with an
 * IValsaBexoolEstimationService; the id is stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateValsaBexoolEstimationService : IMethodSpecificRequest<IValsaBexoolEstimationService>
{
	public CreateValsaBexoolEstimationService(string methodId)
	{
		MethodId = methodId;
	}

	public string MethodId { get; }
}
