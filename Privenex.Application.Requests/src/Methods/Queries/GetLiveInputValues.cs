using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Request for the current non-computed values from input devices of the running method.
    /// </summary>
    public class GetLiveInputValues : IMethodSpecificRequest<ComputedValuesDto>
    {
        /// <inheritdoc />
        public GetLiveInputValues(string methodId)
        {
            // The id is not null-checked.
            MethodId = methodId;
        }

        /// <inheritdoc />
        public string MethodId { get; }
    }
}
