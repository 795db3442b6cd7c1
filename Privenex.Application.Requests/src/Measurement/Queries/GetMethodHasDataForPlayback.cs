/*
 * Method-specific query answered with a bool telling whether the method has data for playback.
 */
using Privenex.Application.Requests.Common.Requests;
using MediatR;

namespace Privenex.Application.Requests.Measurement.Queries
{
    public class GetMethodHasDataForPlayback : IMethodSpecificRequest<bool>
    {
        public GetMethodHasDataForPlayback(string methodId)
        {
            MethodId = methodId;
        }

        public string MethodId { get; }
    }
}
