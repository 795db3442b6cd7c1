/*
 * Replays input values recorded in a tab-separated data file, keyed by frame id. The constructor
 * checks its arguments and the file, maps each requested input's probe id to a header column and
 * loads every row at once. The reader then stays open until Dispose, or is disposed at once if
 * reading fails. UpdateLastValues fills the caller's dictionary for a frame from the preloaded
 * rows, writing null for inputs without a column and for unknown frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Inputs;

internal sealed class RecordedInputValuesProvider : IInputValuesProvider
{
	private const int NotFoundIndex = -1;


	private readonly ITsvValuesReader _reader;
	/// <summary>
	/// Keyed by each requested input and built once from the header.
	/// </summary>
	private readonly IReadOnlyDictionary<ProbeValueId, int> _indexByValueId; // value could be NotFoundIndex


	/// <summary>
	/// Every recorded row, read up front so lookups never touch the file.
	/// </summary>
	private readonly IReadOnlyDictionary<long, double?[]> _valuesByFrameId;


	public RecordedInputValuesProvider(IReadOnlyCollection<ProbeValueId> inputValueTypes, ITsvDataFileFactory tsvDataFileFactory,
		string dataFilePath)
	{
		if (inputValueTypes == null)
		{
			throw new ArgumentNullException(nameof(inputValueTypes));
		}

		if (dataFilePath == null)
		{
			throw new ArgumentNullException(nameof(dataFilePath));
		}

		if (inputValueTypes.Any(val => !val.IsInput))
		{
			throw new ArgumentException("One or more value types are not inputs.", nameof(inputValueTypes));
		}

		if (!File.Exists(dataFilePath))
		{
			throw new InvalidOperationException("Input data had not been previously recorded.");
		}

		var reader = tsvDataFileFactory.CreateReader(dataFilePath);
		try
		{
			// Header name to column position; a repeated header name makes ToDictionary throw,
			// which disposes the reader.
			var valueNamesByIndex = reader.ReadValuesHeader().Select((name, index) => new
			{
				v = name,
				i = index,
			}).ToDictionary(pair => pair.v, pair => pair.i);
			// A duplicate input in inputValueTypes also throws here.
			_indexByValueId = inputValueTypes.ToDictionary(inputValueType => inputValueType, inputValueType =>
				valueNamesByIndex.TryGetValue(inputValueType.ProbeId, out int index) ? index : NotFoundIndex);

			_valuesByFrameId = reader.ReadAllValues();
		}
		catch (Exception)
		{
			reader.Dispose();
			throw;
		}


		InputDataFilePath = dataFilePath;
		_reader = reader;
	}


	public string InputDataFilePath { get; }


	public void ClearLastValues()
	{
		// no-op
	}

	public void UpdateLastValues(long frameId, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
	{
		if (valuesToUpdate == null)
		{
			throw new ArgumentNullException(nameof(valuesToUpdate));
		}

		// Every requested input is written on each call, so no value from an earlier frame
		// survives for these keys.
		if (_valuesByFrameId.TryGetValue(frameId, out var frameValues))
		{
			foreach (var kvp in _indexByValueId)
			{
				if (kvp.Value != NotFoundIndex)
				{
					valuesToUpdate[kvp.Key] = new ComputedValue(frameValues[kvp.Value]);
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


	public void Dispose()
	{
		_reader.Dispose();
	}
}
