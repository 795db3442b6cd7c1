/*
 * Writes only the chosen computed values of a measurement to a single TSV file, one header row
 * followed by one row per frame. The constructor settles the file path and creates the writer;
 * WriteHeader and Write both walk the configured computed values in the same order and skip
 * frame-info values, so each header column lines up with its value column. With no computed values
 * selected no writer exists, and WriteHeader, Write and Dispose then do nothing beyond the null
 * check Write applies to its argument. Header names for input and custom values come from
 * MeasurementDataFullExporter's helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Probes;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using Utils.Common.Extensions;

namespace Privenex.Domain.Persistence.Exporters
{
    /// <summary>
    /// Exports minimal data selection in a tsv format.
    /// <see cref="IMeasurementDataExporter"/>
    /// </summary>
    public class MeasurementDataSelectionExporter : IMeasurementDataExporter
    {
        private const string TsvFileExtension = ".tsv";

        private readonly IReadOnlyCollection<ComputedValueConfig> _computedValues;
        private readonly IReadOnlyCollection<InputValueConfig> _inputValues;
        private readonly IReadOnlyCollection<Probe> _probes;
        private readonly ICustomValueScriptRepository _scriptRepository;
        /// <summary>
        /// Stays null when no computed values were selected; every method tests it before writing.
        /// </summary>
        private readonly ITsvValuesWriter _dataWriter;

        public MeasurementDataSelectionExporter(ITsvDataFileFactory tsvDataFileFactory, IReadOnlyCollection<ComputedValueConfig> computedValues,
            IReadOnlyCollection<InputValueConfig> inputValues, IReadOnlyCollection<Probe> probes, ICustomValueScriptRepository scriptRepository,
            string exportPath, bool appendTimestampToSelectionFilename, string decimalSeparator, bool flushEveryLine)
        {
            if (tsvDataFileFactory == null) throw new ArgumentNullException(nameof(tsvDataFileFactory));
            if (exportPath == null) throw new ArgumentNullException(nameof(exportPath));

            _computedValues = computedValues ?? throw new ArgumentNullException(nameof(computedValues));
            _inputValues = inputValues ?? throw new ArgumentNullException(nameof(inputValues));
            _probes = probes ?? throw new ArgumentNullException(nameof(probes));
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));

            if (!computedValues.Any())
            {
                // No values were selected for export, so no file is written.
                return;
            }

            // With the timestamp option the stamp is joined to the file name with "_", and
            // Path.Combine keeps only the folder and the new name, dropping the original
            // extension.
            if (appendTimestampToSelectionFilename)
            {
                var dir = Path.GetDirectoryName(exportPath);
                var name = Path.GetFileNameWithoutExtension(exportPath);
                name = name + "_" + DateTime.Now.ToCompactString("_");
                exportPath = Path.Combine(dir, name);
            }
            // The file always ends in .tsv whatever extension was given, e.g. "out/data.csv"
            // becomes "out/data.tsv".
            exportPath = Path.ChangeExtension(exportPath, TsvFileExtension);
            _dataWriter = tsvDataFileFactory.CreateWriter(exportPath, decimalSeparator, flushEveryLine);
        }

        #region Implementation of IExporter
        /// <see cref="IExporter.WriteHeader"/>
        public void WriteHeader()
        {
            if (_dataWriter == null)
                return;

            // Frame-info values are excluded here and in Write with the same filter over the same
            // collection, which keeps header columns and value columns aligned.
            var columnNames = _computedValues
                .Where(item => !item.Id.IsFrameInfo) // Ignore width, height, timestamp in data writing
                .Select(item =>
                {
                    if (item.Id.IsInput)
                    {
                        return MeasurementDataFullExporter.GetInputValueHeaderName(item, _inputValues);
                    }

                    if (item.Id.IsCustomValue)
                    {
                        return MeasurementDataFullExporter.GetCustomValueHeaderName(item, _scriptRepository);
                    }

                    // Single throws unless exactly one configured probe has the value's probe id,
                    // so each probe-based value must refer to one known probe.
                    var probe = _probes.Single(probe => probe.Id == item.Id.ProbeId);
                    var unitName = item.Id.ValueType.GetUnitName(probe.LengthUnitName);

                    // Probe columns are labelled as display name, value type and unit in brackets,
                    // e.g. "Probe 1 - Strain [mm]"; the unit comes from the value type and the
                    // probe's length unit name.
                    return MeasurementDataFullExporter.GetHeaderName($"{probe.DisplayName} - {item.Id.ValueType} [{unitName}]", null);
                });
            _dataWriter?.WriteValuesHeader(columnNames);
        }
        #endregion

        #region Implementation of IMeasurementExporter
        /// <see cref="IMeasurementDataExporter.Write"/>
        public void Write(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> computedValues, IReadOnlyList<IComputedProbe> trackedProbes)
        {
            // The argument is validated before the writer check, so a null dictionary throws even
            // when no file is being written.
            if (computedValues == null) throw new ArgumentNullException(nameof(computedValues));

            if (_dataWriter == null)
                return;

            // Each selected value is looked up by its id in the frame's computed values; a value
            // missing from the dictionary fails in the indexer.
            var columnValues = _computedValues
                .Where(v => !v.Id.IsFrameInfo) // Ignore width, height, timestamp in data writing
                .Select(v => computedValues[v.Id].Value);
            _dataWriter.WriteValues(frameId, timeStampSec, columnValues);
        }
        #endregion

        #region Implementation of IDisposable
        /// <see cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // The writer may not exist when nothing was selected, hence the null-conditional call.
            _dataWriter?.Dispose();
        }
        #endregion
    }
}
