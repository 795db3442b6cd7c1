/*
 * Method-scoped query for vibrography info about an open method, parameterized by how many seconds
 * of frequency history to cover and an optional window size in samples.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Gets the Vibrography method in open method.
    /// </summary>
    public class GetMethodVibrographyInfo : IMethodSpecificRequest<MethodVibrographyInfoDto>
    {
        public GetMethodVibrographyInfo(string methodId, double frequencyHistoryLengthSeconds, int? windowSizeSamples)
        {

            MethodId = methodId;
            // Both values are stored as given; neither the history length nor the window size is
            // range-checked here.
            FrequencyHistoryLengthSeconds = frequencyHistoryLengthSeconds;
            WindowSizeSamples = windowSizeSamples;
        }

        public string MethodId { get; }
        public double FrequencyHistoryLengthSeconds { get; }
        public int? WindowSizeSamples { get; }
    }
}
