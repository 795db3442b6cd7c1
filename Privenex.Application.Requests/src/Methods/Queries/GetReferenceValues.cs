using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Measurement.Dtos;
using MediatR;
using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    /// <summary>
    /// Request for the reference nonComputed values from input devices of the running method.
    /// </summary>
    public class GetReferenceValues : IMethodSpecificRequest<ComputedValuesDto>
    {
        /// <inheritdoc />
        public GetReferenceValues(string methodId, IReadOnlyList<string> filteredProbeIds)
        {
            // The filter list is stored as passed and is not null-checked.
            MethodId = methodId;
            FilteredProbeIds = filteredProbeIds;
        }

        /// <inheritdoc />
        public string MethodId { get; }

        public IReadOnlyList<string> FilteredProbeIds { get; }
    }
}
