/*
 * Skippable method-specific query for a method's most recent ComputedValuesDto. CanSkipQueue
 * defaults to false, and the method id is stored without a null check.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetLastComputedValues : ISkippableMethodSpecificRequest<ComputedValuesDto>
    {
        public GetLastComputedValues(string methodId, bool canSkipQueue = false)
        {
            MethodId = methodId;
            CanSkipQueue = canSkipQueue;
        }

        public bool CanSkipQueue { get; }
        public string MethodId { get; }
    }
}
