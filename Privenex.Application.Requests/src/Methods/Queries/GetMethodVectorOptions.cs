/*
 * Method-scoped query for the vector options of an open method; it returns the same DTO type that
 * the vector options changed notification carries.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Gets the Vector options in open method.
    /// </summary>
    public class GetMethodVectorOptions : IMethodSpecificRequest<MethodVectorOptionsDto>
    {
        public GetMethodVectorOptions(string methodId)
        {
            
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
