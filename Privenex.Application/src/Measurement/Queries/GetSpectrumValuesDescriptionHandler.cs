/*
 * Describes each spectrum value computed by the open method as a ComputedValueDescriptionDto with
 * its unit, value type and probe alias. The static GetComputedSpectrumValues filter is shared with
 * GetLastSpectrumValuesHandler, so the descriptions and the last spectra line up item for item. No
 * open method gives null, and a method without spectrum values gives an empty list.
 */
namespace Privenex.Application.Measurement.Queries
{
    using Privenex.Application.Common.Requests;
    using Privenex.Application.Requests.Methods.Dtos;
    using Privenex.Application.Requests.Methods.Queries;
    using Privenex.Domain.Common;
    using Privenex.Domain.Methods;
    using Privenex.Domain.Methods.Values;
    using Privenex.Domain.Probes.Reference;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Utility.QueueableRequest;
    using Utils.Common.Extensions;

    public class GetSpectrumValuesDescriptionHandler : IQueueableRequestHandler<GetSpectrumValuesDescription, List<ComputedValueDescriptionDto>>
    {
        private readonly IDomainApp _app;

        public GetSpectrumValuesDescriptionHandler(IDomainApp app) => _app = app;

        public Task<List<ComputedValueDescriptionDto>> Handle(GetSpectrumValuesDescription request, CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult((List<ComputedValueDescriptionDto>)null);

            var spectrumValues = new List<ComputedValueDescriptionDto>();
            foreach (var valueId in GetComputedSpectrumValues(method))
            {
                (string unit, string customDescription) = GetValueUnitNameAndCustomDescription(valueId, method);
                // The domain value type is converted to its DTO counterpart with ConvertTo.
                var valueTypeDto = valueId.ValueType.ConvertTo<ComputedValueTypeDto>();

                // A null unit becomes an empty string. The two empty lists and IsAvailable set to
                // true are the same for every spectrum description, and Origin marks each one as a
                // spectrum value.
                var description = new ComputedValueDescriptionDto(valueId.ProbeId, unit ?? "", new List<string>(), new List<string>())
                {
                    ValueType = valueTypeDto,
                    IsAvailable = true,
                    CustomDescription = customDescription,
                    Origin = ComputedValueOriginDto.SpectrumValue
                };

                spectrumValues.Add(description);
            }

            return Task.FromResult(spectrumValues);
        }

        /// <summary>
        /// Keeps only the computed value ids whose value type is a spectrum value, in the order the
        /// method reports them.
        /// </summary>
        public static ProbeValueId[] GetComputedSpectrumValues(Method method) =>
            method.GetComputedValueTypes().Where(t => t.ValueType.IsSpectrumValue()).ToArray();

        /// <summary>
        /// The unit comes from the value type, given the matching probe's length unit name, and the
        /// alias is the probe's own.
        /// </summary>
        private static (string unit, string customDescription) GetValueUnitNameAndCustomDescription(ProbeValueId probeValueId, Method method)
        {
            string customUnit = null, alias = null;
            // Custom values skip the probe lookup, so they get a unit without a probe length unit
            // and a null alias; for other values, SingleOrDefault gives null when no probe has the
            // id and throws when more than one does.
            Probe probe = probeValueId.IsCustomValue ? null :
                method.Probes
                .SingleOrDefault(probe => probe.Id == probeValueId.ProbeId);

            customUnit ??= probeValueId.ValueType.GetUnitName(probe?.LengthUnitName);
            alias ??= probe?.Alias;

            return (customUnit, alias);
        }
    }
}
