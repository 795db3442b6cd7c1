/*
 * Method-scoped query for the vibrography options of an open method; unlike the info query, it
 * takes no history length and no window size.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Gets the Vibrography method in open method.
    /// </summary>
    public class GetMethodVibrographyOptions : IMethodSpecificRequest<MethodVibrographyOptionsDto>
    {
        public GetMethodVibrographyOptions(string methodId)
        {

            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
