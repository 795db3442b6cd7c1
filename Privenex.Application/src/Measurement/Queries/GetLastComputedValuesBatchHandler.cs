/*
 * Returns every set of computed values held in the method computer's last values history, as one
 * DTO per time stamp, with the values in the order the method lists its computed value types. It
 * returns null when the method identity or the computer is missing, or when the history is null.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods.Values;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries {
/// <summary>
/// Handler for a query that returns computed values from every method computation since last request
/// </summary>
public class GetLastComputedValuesBatchHandler : IQueueableRequestHandler<GetLastComputedValuesBatch, List<ComputedValuesDto>> {
    private readonly IDomainApp _app;

    public GetLastComputedValuesBatchHandler(IDomainApp app) {
        _app = app;
    }

    public Task<List<ComputedValuesDto>> Handle(GetLastComputedValuesBatch request, CancellationToken cancellationToken) {
        var trackedProbes = _app.MethodComputer;
        if (!request.TryGetMethodIdentity(_app, out var method) || trackedProbes == null) {
            return Task.FromResult<List<ComputedValuesDto>>(null);
        }

        var valueTypes = method.GetComputedValueTypes();
        var valuesHistory = trackedProbes.GetLastValuesHistory();
        // If no new values from the last update, just skip
        if (valuesHistory == null) {
            return Task.FromResult<List<ComputedValuesDto>>(null);
        }

        // Column positions are looked up once and reused for every row. For example, types [A, B]
        // stored at history columns 3 and 0 give [3, 0], so each row emits values[3] and then
        // values[0].
        var valueIndexes = valueTypes.Select<ProbeValueId, int>(valuesHistory.GetValueIndex).ToArray();

        // Row i of Values is paired with TimeStampsSeconds[i], so the time stamp list needs an
        // entry for every row.
        return Task.FromResult(
            valuesHistory.Values.Select((values, i) => new ComputedValuesDto {
                    TimeStampSeconds = valuesHistory.TimeStampsSeconds[i],
                    Values = valueIndexes.Select(index => values[index].ToNullableComputedValueDto()).ToList()
                }).ToList()
        );
    }
}
}
