/*
 * Skippable method-specific query answered with a list of ComputedValuesDto rather than a single
 * set. CanSkipQueue defaults to false, and the method id is stored without a null check.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetLastComputedValuesBatch : ISkippableMethodSpecificRequest<List<ComputedValuesDto>>
    {
        public GetLastComputedValuesBatch(string methodId, bool canSkipQueue = false)
        {
            MethodId = methodId;
            CanSkipQueue = canSkipQueue;
        }

        public bool CanSkipQueue { get; }
        public string MethodId { get; }
    }
}
