/*
 * A query carrying a method id, whose handler replies with a single integer.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetComputationStep : IMethodSpecificRequest<int>
    {
        public GetComputationStep(string methodId)
        {
            // Unlike GetComputationRange, this constructor accepts a null id.
            MethodId = methodId;
        }

        public string MethodId { get; }

    }

}
