/*
 * Describes each computed value of a method: its probe id, value type, origin, availability, unit
 * name and custom description. Handle first reads the header row of the offline method's custom
 * values TSV file, when one exists, into a map from each value name to the text of the header's
 * second regex group. It then builds one ComputedValueDescriptionDto per value type, in the
 * method's own order. GetValueUnitNameAndCustomDescription resolves unit and description from that
 * map, the script repository, the input configs and the probes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using Privenex.Domain.Utilities;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Utils.Common.Extensions;
using Feature = Sentinel.Licensing.Feature;
using ComputedValueDescriptionDto = Privenex.Application.Requests.PostProcessMeasurement.Dtos.ComputedValueDescriptionDto;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetComputedValuesDescriptionHandler : IQueueableRequestHandler<GetComputedValuesDescription,
        List<ComputedValueDescriptionDto>>
    {
        private readonly IDomainApp _app;
        private readonly ICustomValueScriptRepository _scriptRepository;
        private readonly ILicenseManager _licenseManager;
        private readonly ITsvDataFileFactory _tsvDataFileFactory;

        public GetComputedValuesDescriptionHandler(
            IDomainApp app, ICustomValueScriptRepository scriptRepository, ILicenseManager licenseManager,
            ITsvDataFileFactory tsvDataFileFactory)
        {
            _app = app;
            _scriptRepository = scriptRepository;
            _licenseManager = licenseManager;
            _tsvDataFileFactory = tsvDataFileFactory;
        }

        public Task<List<ComputedValueDescriptionDto>> Handle(GetComputedValuesDescription request,
            CancellationToken cancellationToken)
        {
            if (!request.TryGetMethodIdentity(_app, out var method))
                return Task.FromResult<List<ComputedValueDescriptionDto>>(null);

            var dtos = new List<ComputedValueDescriptionDto>();
            var computedValueTypes = method.GetComputedValueTypes();
            var unitNameByCustomValueName = new Dictionary<string, string>();

            // File.Exists returns false for a null path, so a missing ResultsInfo or file path
            // simply skips the header step.
            if (method is OfflineMethod offlineMethod &&
                File.Exists(offlineMethod.ResultsInfo?.CustomValuesFilePath))
            {
                using var tsvReader = _tsvDataFileFactory.CreateReader(offlineMethod.ResultsInfo.CustomValuesFilePath);
                var headerNames = tsvReader.ReadValuesHeader(); // first value is time and should be skipped

                for (var index = 0; index < headerNames.Length; index++)
                {
                    // Only a leading "Time [s]" column is skipped; the same text in a later column
                    // is matched like any other header.
                    if (index == 0 && headerNames[index] == "Time [s]")
                        continue;

                    var match = TsvValuesHelper.HeaderRegex.Match(headerNames[index]);
                    // Headers that do not match HeaderRegex are ignored, and a match supplies the
                    // value name in group 1.
                    if (match.Success && match.Groups.Count > 1)
                    {
                        var valueName = match.Groups[1].Value;
                        if (unitNameByCustomValueName.ContainsKey(valueName))
                            throw new InvalidOperationException("Logic error - header names must be unique.");

                        // Groups.Count depends on the pattern, not on the header, so either every
                        // match stores group 2 or every match stores null. The stored text later
                        // serves as the custom value's unit name.
                        string customDescription = match.Groups.Count >= 3 ? match.Groups[2].Value : null;
                        unitNameByCustomValueName[valueName] = customDescription;
                    }
                }
            }

            foreach (var valueType in computedValueTypes)
            {
                // Null unit or description becomes an empty string in the dto, so these two dto
                // fields are never null.
                var (unitName, customLabel) = GetValueUnitNameAndCustomDescription(valueType, method, unitNameByCustomValueName);

                var computedValueDescriptionDto = new ComputedValueDescriptionDto
                {
                    ProbeId = valueType.ProbeId,
                    ValueType = valueType.ValueType.ConvertTo<ComputedValueTypeDto>(),
                    Origin = GetValueOrigin(valueType),
                    IsAvailable = IsValueAvailable(valueType),
                    UnitName = unitName ?? "",
                    CustomDescription = customLabel ?? ""
                };

                dtos.Add(computedValueDescriptionDto);
            }

            return Task.FromResult(dtos);
        }

        /// <summary>
        /// A custom value found in the TSV map takes the map text as its unit without consulting
        /// the script repository; otherwise a stored script's Unit is used. An input value takes
        /// unit and description from its input config, overriding any earlier unit. Anything still
        /// null falls back to the value type's unit name, using the probe's length unit, and to the
        /// probe's alias.
        /// </summary>
        private (string unitName, string customDescription) GetValueUnitNameAndCustomDescription(
            ProbeValueId probeValueId, Method method, Dictionary<string, string> unitNameByCustomValueName)
        {
            string unitName = null;
            string customValueDescription = null;

            if (probeValueId.IsCustomValue)
            {
                if (unitNameByCustomValueName.TryGetValue(probeValueId.ProbeId, out var name))
                {
                    unitName = name;
                }
                else if (_scriptRepository.Contains(probeValueId.ProbeId))
                {
                    var entity = _scriptRepository.TryLoad(probeValueId.ProbeId);
                    unitName = entity?.Unit;
                }
            }

            if (probeValueId.IsInput)
            {
                // SingleOrDefault throws if two input configs share this id, so input ids must be
                // unique within the method.
                var inputValueConfig =
                    method.InputValues.SingleOrDefault(comp => comp.Id == probeValueId);
                unitName = inputValueConfig?.Unit;
                customValueDescription = inputValueConfig?.Description;
            }

            // Custom values are never looked up among probes, so their fallback unit uses a null
            // length unit and their description cannot come from an alias.
            var probe = probeValueId.IsCustomValue
                ? null
                : method.Probes.SingleOrDefault(probe => probe.Id == probeValueId.ProbeId);

            if (unitName == null)
                unitName = probeValueId.ValueType.GetUnitName(probe?.LengthUnitName);

            if (customValueDescription == null)
                customValueDescription = probe?.Alias;

            return (unitName, customValueDescription);
        }

        /// <summary>
        /// The checks run in order, so an id flagged both as frame info and as custom value reports
        /// FrameInfo. Anything with none of the three flags counts as a probe.
        /// </summary>
        private static ComputedValueOriginDto GetValueOrigin(ProbeValueId id)
        {
            if (id.IsFrameInfo)
                return ComputedValueOriginDto.FrameInfo;
            if (id.IsCustomValue)
                return ComputedValueOriginDto.CustomValueScript;
            if (id.IsInput)
                return ComputedValueOriginDto.Input;

            return ComputedValueOriginDto.Probe;
        }

        /// <summary>
        /// A custom value is available only while its script exists in the repository. Inputs need
        /// either the Inputs or the InputsPop license feature, and all other values are always
        /// available.
        /// </summary>
        private bool IsValueAvailable(ProbeValueId id)
        {
            if (id.IsCustomValue)
                return _scriptRepository.Contains(id.ProbeId);

            if (id.IsInput)
                return _licenseManager.IsFeatureAvailable(Feature.Inputs) ||
                       _licenseManager.IsFeatureAvailable(Feature.InputsPop);

            // remaining are metrics
            return true;
        }
    }
}
