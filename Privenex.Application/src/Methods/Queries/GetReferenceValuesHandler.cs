using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetReferenceValues"/>
    /// </summary>
    public class GetReferenceValuesHandler : IQueueableRequestHandler<GetReferenceValues, ComputedValuesDto>
    {
        private readonly IDomainApp _app;
        private readonly IComputedProbeFactory _computedProbeFactory;

        public GetReferenceValuesHandler(
            IDomainApp app,
            IComputedProbeFactory computedProbeFactory)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _computedProbeFactory = computedProbeFactory ?? throw new ArgumentNullException(nameof(computedProbeFactory));
        }

        public Task<ComputedValuesDto> Handle(GetReferenceValues request, CancellationToken cancellationToken)
        {
            // cannot work without method
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                // A missing method yields null rather than an exception, so callers must handle a
                // null result.
                return Task.FromResult<ComputedValuesDto>(null);
            }

            var valueTypes = method.GetComputedValueTypes();
            var probes = _computedProbeFactory.CreateComputedProbesForMethod(method, request.FilteredProbeIds);

            // value with index 0 must be the timestamp of the measurement as this is a "zero-point" along the time axis
            ComputedValuesDto results = new ComputedValuesDto()
            {
                TimeStampSeconds = 0.0,
                Values = new ComputedValueDto?[valueTypes.Length]
            };

            // convert the current values to DTOs
            for (int i = 0; i < valueTypes.Length; i++)
            {
                ProbeValueId probeValueId = valueTypes[i];

                // special cases: frameInfo and inputs
                if (probeValueId.IsFrameInfo || probeValueId.IsInput)
                {
                    // these values are unimportant for this screen - we return all zeros (constructor initializes
                    // array with default items)
                    continue;
                }

                // case of filtered ids
                if (request.FilteredProbeIds != null && !request.FilteredProbeIds.Contains(probeValueId.ProbeId))
                {
                    // Ids outside the filter are skipped, matching the probe set the factory
                    // created from the same filter.
                    continue;
                }

                // custom values will not be set (there's nothing to display)
                if (probeValueId.IsCustomValue)
                {
                    // Custom values get a default DTO rather than being left at the array default.
                    results.Values[i] = new ComputedValueDto();
                    continue;
                }

                // now take the probe and find the value
                var probe = probes.Single(p => p.Id == probeValueId.ProbeId);
                var computedValue = probe.GetCurrentValue(probeValueId.ValueType, false);

                // tare the value if applicable
                if (method is RealtimeMethod) // online method here, we know probeValueId.ProbeId
                {
                    // Only realtime methods are tared. Single throws unless exactly one computed
                    // value matches this id.
                    var value = method.ComputedValues
                        .Single(item => item.Id == probeValueId);
                    computedValue.IsTared = value.TareValue != 0;
                    // For example, a reading of 5.0 with a tare of 1.5 gives 3.5. A zero tare
                    // leaves the value unchanged and unflagged.
                    computedValue.Value -= value.TareValue;
                }

                // note the frame info must be set separately!
                results.Values[i] = computedValue.ToComputedValueDto();
            }

            return Task.FromResult(results);
        }
    }
}
