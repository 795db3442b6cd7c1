/*
 * Returns the latest single set of computed values from the method computer together with its time
 * stamp. It returns null when there is no method identity, no computer, or no new values.
 */
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries {
/// <summary>
/// Handler for a query that returns last computed values
/// </summary>
public class GetLastComputedValuesHandler : IQueueableRequestHandler<GetLastComputedValues, ComputedValuesDto> {
    private readonly IDomainApp _app;

    /// <summary>
    /// Constructor
    /// </summary>
    public GetLastComputedValuesHandler(IDomainApp app) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    /// <inheritdoc />
    public Task<ComputedValuesDto> Handle(GetLastComputedValues request, CancellationToken cancellationToken) {
        var trackedProbes = _app.MethodComputer;
        if (!request.TryGetMethodIdentity(_app, out var method) || trackedProbes == null) {
            return Task.FromResult<ComputedValuesDto>(null);
        }

        var valueTypes = method.GetComputedValueTypes();
        // The time stamp of this set comes back through the out parameter, alongside the values.
        var computedValues = trackedProbes.GetLastValues(out var timeStampSeconds);
        // If no new values from the last update, just skip
        if (computedValues == null) {
            return Task.FromResult<ComputedValuesDto>(null);
        }

        // Values are looked up by value type rather than by position, in the order the method
        // lists its computed types, and each one becomes a nullable value DTO.
        var values = valueTypes.Select(valueType => computedValues[valueType].ToNullableComputedValueDto()).ToList();
        return Task.FromResult(new ComputedValuesDto {
            TimeStampSeconds = timeStampSeconds,
            Values = values
        });
    }
}
}
