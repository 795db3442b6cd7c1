/*
 * Method-scoped query returning the output value configs of a method bundled in one DTO rather
 * than as a list.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetOutputValuesConfigs : IMethodSpecificRequest<OutputValueConfigsDto>
    {
        public GetOutputValuesConfigs(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
