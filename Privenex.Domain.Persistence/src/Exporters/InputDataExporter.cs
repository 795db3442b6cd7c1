/*
 * Collects input values frame by frame in memory and writes them to a single TSV file only when
 * SaveAll runs. Each row keeps its values in the order of the configured input value types, which
 * is the same order SaveAll uses for the header, so the columns line up. The constructor accepts
 * only input value types and a file path whose directory already exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs.Exporters;
using Privenex.Domain.Utilities;
using Privenex.Domain.Persistence.Resources;

namespace Privenex.Domain.Persistence.Exporters
{
    public class InputDataExporter : IInputDataExporter
    {
        private readonly IReadOnlyCollection<ProbeValueId> _inputValueTypes;
        private readonly ITsvDataFileFactory _writerFactory;
        private readonly string _decimalSeparator;

        private readonly List<InputData> _data = new List<InputData>();

        public InputDataExporter(ITsvDataFileFactory tsvDataFileFactory, IReadOnlyCollection<ProbeValueId> inputValueTypes, string dataFilePath, string decimalSeparator)
        {
            if (tsvDataFileFactory == null)
                throw new ArgumentNullException(nameof(tsvDataFileFactory));
            if (inputValueTypes.Any(val => !val.IsInput))
                throw new ArgumentException(Strings.OneOrMoreValueTypesAreNotInputs, nameof(inputValueTypes));
            if (!System.IO.Directory.Exists(System.IO.Path.GetDirectoryName(dataFilePath)))
                throw new InvalidOperationException("Directory for recording input data does not exist.");

            _inputValueTypes = inputValueTypes ?? throw new ArgumentNullException(nameof(inputValueTypes));
            InputDataFilePath = dataFilePath;
            _writerFactory = tsvDataFileFactory;
            _decimalSeparator = decimalSeparator;
        }

        public string InputDataFilePath { get; }

        public void AddData(long frameId, double timeStampSec, IReadOnlyDictionary<ProbeValueId, ComputedValue> inputValues)
        {
            // Takes one value per configured type, in that collection's order. A type missing from
            // inputValues makes the lookup fail before anything is buffered.
            var values = _inputValueTypes.Select(v => inputValues[v].Value).ToList();

            var data = new InputData
            {
                FrameId = frameId,
                TimeStampSec = timeStampSec,
                Values = values
            };
            _data.Add(data);
        }

        public void SaveAll()
        {
            // Line flushing is off because all rows are written in one pass and the writer is
            // disposed right after.
            using (var fileWriter = _writerFactory.CreateWriter(InputDataFilePath, _decimalSeparator, flushEveryLine: false))
            {
                var header = _inputValueTypes.Select(v => v.ProbeId);
                fileWriter.WriteValuesHeader(header);
                foreach (var item in _data)
                    fileWriter.WriteValues(item.FrameId, item.TimeStampSec, item.Values);

                // The buffer is emptied only after every row has been written. If writing throws,
                // the rows stay for another try; after a successful save, a later SaveAll writes
                // only rows added since.
                _data.Clear();
            }
        }

        private class InputData
        {
            public long FrameId { get; set; }

            public double TimeStampSec { get; set; }

            public IReadOnlyList<double?> Values { get; set; }
        }
    }
}
