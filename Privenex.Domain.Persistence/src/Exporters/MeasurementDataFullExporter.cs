/*
 * Streams measurement results to files as they are computed: one TSV for input values, one for
 * custom values, and per-probe output through a probe exporter aggregator. The constructor
 * validates its arguments and opens a TSV writer only when its list of value types is non-empty,
 * so later calls skip a missing writer through null checks. WriteHeader is meant to run once
 * before the per-frame Write calls, and Dispose closes every file. Header names come from input
 * value configs or custom value scripts, with the unit in brackets when one is known.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Privenex.Domain.Persistence.Resources;
using Privenex.Domain.Scripts;

namespace Privenex.Domain.Persistence.Exporters
{
    public class MeasurementDataFullExporter : IMeasurementDataExporter
    {
        private readonly IReadOnlyCollection<InputValueConfig> _inputValueConfigs;
        private readonly IReadOnlyList<ComputedValueConfig> _inputValueTypes;
        private readonly IReadOnlyCollection<ComputedValueConfig> _customValueTypes;
        private readonly ITsvValuesWriter _inputDataWriter;
        private readonly ITsvValuesWriter _customValuesWriter;
        private readonly IProbeExporterAggregator _probeExporter;
        private readonly ICustomValueScriptRepository _scriptRepository;

        public MeasurementDataFullExporter(IAppFilePaths appFilePaths, ITsvDataFileFactory tsvDataFileFactory, IReadOnlyCollection<InputValueConfig> inputValueConfigs, IReadOnlyList<ComputedValueConfig> inputValueTypes, 
             IReadOnlyCollection<ComputedValueConfig> customValues, IReadOnlyCollection<Probe> probes, ITextureCoordinateMapper mapper, IProbeExporterFactory probeExporterFactory, ICustomValueScriptRepository scriptRepository, string exportDirectory, 
            string decimalSeparator, DicAreaExportType dicAreaExportType, bool flushEveryLine)
        {
            if (tsvDataFileFactory == null)
                throw new ArgumentNullException(nameof(tsvDataFileFactory));
            if (probes == null)
                throw new ArgumentNullException(nameof(probes));
            if (mapper == null)
                throw new ArgumentNullException(nameof(mapper));
            if (probeExporterFactory == null)
                throw new ArgumentNullException(nameof(probeExporterFactory));

            _inputValueConfigs = inputValueConfigs ?? throw new ArgumentNullException(nameof(inputValueConfigs));
            _inputValueTypes = inputValueTypes ?? throw new ArgumentNullException(nameof(inputValueTypes));
            _customValueTypes = customValues ?? throw new ArgumentNullException(nameof(customValues));
            
            // Each list must hold only its own kind of value id, since each goes to its own file.
            if (inputValueTypes.Any(val => !val.Id.IsInput))
                throw new ArgumentException(Strings.OneOrMoreValueTypesAreNotInputs, nameof(inputValueTypes));
            if (customValues.Any(val => !val.Id.IsCustomValue))
                throw new ArgumentException(Strings.OneOrMoreValueTypesAreNotCustomValues, nameof(customValues));

            if (!Directory.Exists(exportDirectory))
                throw new DirectoryNotFoundException("Directory for recording input data does not exist.");

            // The aggregator is built from the probes, mapper and export settings and owns the
            // per-probe files; it is disposed together with this exporter.
            _probeExporter = new ProbeExporterAggregator(probeExporterFactory, probes, mapper, exportDirectory, dicAreaExportType, flushEveryLine);
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));

            // With no input value types the writer stays null and no input values file is created.
            if (inputValueTypes.Any())
            {
                var inputDataFile = Path.Combine(exportDirectory, appFilePaths.InputValuesDataFileName);
                _inputDataWriter = tsvDataFileFactory.CreateWriter(inputDataFile, decimalSeparator, flushEveryLine);
            }

            if (customValues.Any())
            {
                var customValuesFile = Path.Combine(exportDirectory, appFilePaths.CustomValuesDataFileName);
                _customValuesWriter = tsvDataFileFactory.CreateWriter(customValuesFile, decimalSeparator, flushEveryLine);
            }
        }

        public void WriteHeader()
        {
            var inputValueNames = _inputValueTypes.Select(item => GetInputValueHeaderName(item, _inputValueConfigs));
            var customValueNames = _customValueTypes.Select(item => GetCustomValueHeaderName(item, _scriptRepository));
            _inputDataWriter?.WriteValuesHeader(inputValueNames);
            _customValuesWriter?.WriteValuesHeader(customValueNames);

            _probeExporter.ExportHeader();
        }

        internal static string GetInputValueHeaderName(ComputedValueConfig inputValueType, IReadOnlyCollection<InputValueConfig> inputValueConfigs)
        {
            // Matches the config by id. SingleOrDefault fails if two configs share the id, and
            // with no match the probe id is used with no unit.
            var config = inputValueConfigs.SingleOrDefault(item => item.Id == inputValueType.Id);
            return GetHeaderName(config?.Description ?? inputValueType.Id.ProbeId, config?.Unit);
        }

        internal static string GetCustomValueHeaderName(ComputedValueConfig customValueType, ICustomValueScriptRepository scriptRepository)
        {
            // Contains is checked first so that only a known script is loaded. A missing script or
            // a null unit leaves the bare probe id.
            var script = scriptRepository.Contains(customValueType.Id.ProbeId)
                ? scriptRepository.TryLoad(customValueType.Id.ProbeId)
                : null;
            return GetHeaderName(customValueType.Id.ProbeId, script?.Unit);
        }

        /// <summary>
        /// For example, id "Force" with unit "N" gives "Force [N]", and a null unit gives just
        /// "Force".
        /// </summary>
        internal static string GetHeaderName(string id, string unit)
        {
            return unit != null ? $"{id} [{unit}]" : id;
        }

        /// <summary>
        /// Both arguments are checked before anything is written, so a null argument leaves every
        /// file without a row for this frame.
        /// </summary>
        public void Write(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues, IReadOnlyList<IComputedProbe> trackedProbes)
        {
            if (computedValues == null)
                throw new ArgumentNullException(nameof(computedValues));
            if (trackedProbes == null)
                throw new ArgumentNullException(nameof(trackedProbes));

            // These queries are lazy and run only when a writer enumerates them. With no writer, a
            // missing key is never looked up; with a writer, any configured id missing from
            // computedValues fails there.
            var inputValueData = _inputValueTypes.Select(v => computedValues[v.Id].Value);
            var customValueData = _customValueTypes.Select(v => computedValues[v.Id].Value);
            _inputDataWriter?.WriteValues(frameId, timeStampSec, inputValueData);
            _customValuesWriter?.WriteValues(frameId, timeStampSec, customValueData);

            _probeExporter.ExportProbes(trackedProbes);
        }

        /// <summary>
        /// Disposes whichever TSV writers were created and the probe aggregator, closing every file
        /// this exporter opened.
        /// </summary>
        public void Dispose()
        {
            _inputDataWriter?.Dispose();
            _customValuesWriter?.Dispose();
            _probeExporter.Dispose();
        }
    }
}
