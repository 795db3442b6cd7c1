/*
 * Request for one method, named by MethodId, that is answered with an
 * IMethodValueConverterService; the id is stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Services;
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class CreateMethodValueConverterService : IMethodSpecificRequest<IMethodValueConverterService>
{
	public CreateMethodValueConverterService(string methodId)
	{
		MethodId = methodId;
	}

	public string MethodId { get; }
}
