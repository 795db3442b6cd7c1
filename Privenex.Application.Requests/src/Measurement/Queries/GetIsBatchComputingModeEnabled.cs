/*
 * Method-specific query answered with a bool telling whether batch computing mode is enabled for
 * the method.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetIsBatchComputingModeEnabled : IMethodSpecificRequest<bool>
    {
        public GetIsBatchComputingModeEnabled(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
