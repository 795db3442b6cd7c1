/*
 * Skippable method-specific query for HwResourcesUsageInfoDto. Besides the method id, it carries
 * whether temporary data counts as available space and the CanSkipQueue flag. Unlike the other
 * skippable queries here, CanSkipQueue has no default.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using Utils.Common.Extensions;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetHwResourcesUsageInfo : ISkippableMethodSpecificRequest<HwResourcesUsageInfoDto>
    {
        public GetHwResourcesUsageInfo(string methodId, bool countTemporaryDataAsAvailableSpace, bool canSkipQueue)
        {
            MethodId = methodId;
            CountTemporaryDataAsAvailableSpace = countTemporaryDataAsAvailableSpace;
            CanSkipQueue = canSkipQueue;
        }

        public string MethodId { get; }
        public bool CountTemporaryDataAsAvailableSpace { get; }
        public bool CanSkipQueue { get; }
    }
}
