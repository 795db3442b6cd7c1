using System;
using System.Collections.Generic;

namespace Privenex.Domain.Utilities;

/// <summary>
/// Writes a header line and then one line of values per frame.
/// </summary>
public interface ITsvValuesWriter : IDisposable
{
    void WriteValuesHeader(IEnumerable<string> valueNames);

    void WriteValues(long frameId, double timeStampSec, IEnumerable<double?> values);
}
