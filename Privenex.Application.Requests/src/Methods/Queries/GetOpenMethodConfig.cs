/*
 * Method-scoped query returning the configuration of the open method, typed as the base config
 * DTO.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetOpenMethodConfig : IMethodSpecificRequest<MethodConfigDtoBase>
    {
        public GetOpenMethodConfig(string methodId)
        {
            MethodId = methodId;
        }
        public string MethodId { get; }
    }
}
