/*
 * Method-specific query answered with a bool telling whether the method has any spectrum values.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetHasMethodAnySpectrumValues : IMethodSpecificRequest<bool>
    {
        public GetHasMethodAnySpectrumValues(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
