/*
 * Method-specific query answered with a bool telling whether the method has any probes.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetHasMethodAnyProbes : IMethodSpecificRequest<bool>
    {
        public GetHasMethodAnyProbes(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
