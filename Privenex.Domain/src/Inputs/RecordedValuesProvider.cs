using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Inputs
{
    /// <summary>
    /// Gets input values from a recorded data file.
    /// </summary>
    /// <seealso cref="IInputValuesProvider" />
    internal sealed class RecordedValuesProvider : IInputValuesProvider
    {
        /// <summary>
        /// The "not found" index
        /// </summary>
        private const int NotFoundIndex = -1;

        /// <summary>
        /// The reader
        /// </summary>
        private readonly ITsvValuesReader _reader;

        /// <summary>
        /// The input value indices
        /// </summary>
        private readonly IReadOnlyDictionary<ProbeValueId, int> _indexByValueId;

        /// <summary>
        /// The values by frame identifier
        /// </summary>
        private readonly IReadOnlyDictionary<long, double?[]> _valuesByFrameId;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordedValuesProvider" /> class.
        /// </summary>
        /// <param name="inputValueTypes">The input value types.</param>
        /// <param name="tsvDataFileFactory">The TSV data file factory.</param>
        /// <param name="dataFilePath">The input data file path.</param>
        /// <exception cref="ArgumentNullException">
        /// inputValueTypes or dataFilePath
        /// </exception>
        /// <exception cref="InvalidOperationException">The data had not been previously recorded.</exception>
        public RecordedValuesProvider(IReadOnlyCollection<ProbeValueId> inputValueTypes, ITsvDataFileFactory tsvDataFileFactory, string dataFilePath)
        {
            if (inputValueTypes == null)
            {
                throw new ArgumentNullException(nameof(inputValueTypes));
            }

            if (dataFilePath == null)
            {
                throw new ArgumentNullException(nameof(dataFilePath));
            }

            if (!File.Exists(dataFilePath))
            {
                throw new InvalidOperationException("The data had not been previously recorded.");
            }

            // The reader is kept in _reader after this block, yet the using statement disposes it
            // when the constructor returns, so Dispose later runs on an already-disposed reader.
            using (var reader = tsvDataFileFactory.CreateReader(dataFilePath))
            {
                var valueNamesByIndex = new Dictionary<string, int>();

                // go through the header and create a dictionary
                var header = reader.ReadValuesHeader();
                for (var i = 0; i < header.Length; i++)
                {
                    // Only column 0 may be the time column; a "Time [s]" header elsewhere is
                    // parsed as an ordinary value header.
                    bool isFrameIdHeader = i == 0 && header[i] == "Time [s]";
                    if (!isFrameIdHeader)
                    {
                        // Match valueName [unit]
                        var headerMatch = TsvValuesHelper.HeaderRegex.Match(header[i]);
                        // Headers that do not match the name-and-unit pattern are skipped, so
                        // their columns are never mapped to any value.
                        if (headerMatch.Success && headerMatch.Groups.Count > 1)
                        {
                            var valueName = headerMatch.Groups[1].Value;

                            // Duplicate names would make the column for a value ambiguous, so the
                            // whole file is refused.
                            if (valueNamesByIndex.ContainsKey(valueName))
                            {
                                throw new InvalidOperationException("Logic error - header names must be unique.");
                            }

                            valueNamesByIndex[valueName] = i;
                        }
                    }
                }

                // Every requested value gets an entry; values absent from the header map to
                // NotFoundIndex and always yield null.
                _indexByValueId = inputValueTypes.ToDictionary(inputValueType => inputValueType, inputValueType => valueNamesByIndex.TryGetValue(inputValueType.ProbeId, out var index) ? index : NotFoundIndex);
                // All rows are loaded up front, so later lookups by frame id never touch the file.
                _valuesByFrameId = reader.ReadAllValues();
                InputDataFilePath = dataFilePath;
                this._reader = reader;
            }
        }

        /// <summary>
        /// Gets the input data file path.
        /// </summary>
        public string InputDataFilePath { get; }

        /// <inheritdoc />
        public void ClearLastValues()
        {
        }

        /// <inheritdoc />
        public void UpdateLastValues(long frameId, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
        {
            if (valuesToUpdate == null)
            {
                throw new ArgumentNullException(nameof(valuesToUpdate));
            }

            // A frame id missing from the recording is not an error; every value is then reported
            // as null.
            var values = _valuesByFrameId.TryGetValue(frameId, out var readValues);

            if (values)
            {
                foreach (var kvp in _indexByValueId)
                {
                    if (kvp.Value != NotFoundIndex)
                    {
                        // The stored index is a header position, so it assumes each row array
                        // keeps the header's column layout including column 0.
                        valuesToUpdate[kvp.Key] = new ComputedValue(readValues[kvp.Value]);
                    }
                    else
                    {
                        valuesToUpdate[kvp.Key] = new ComputedValue(null);
                    }
                }
            }
            else
            {
                foreach (var kvp in _indexByValueId)
                {
                    valuesToUpdate[kvp.Key] = new ComputedValue(null);
                }
            }
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
        }
    }
}
