/*
 * Disposable TSV reader that returns the values header and all rows keyed by a long, with nullable
 * doubles.
 */
using System;
using System.Collections.Generic;

namespace Privenex.Domain.Utilities;

public interface ITsvValuesReader : IDisposable
{
    string[] ReadValuesHeader();

    Dictionary<long, double?[]> ReadAllValues();
}
