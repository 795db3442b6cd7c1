using System.Collections.Generic;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Inputs
{
    /// <summary>
    /// Null object design pattern - used when a specific provider is not needed.
    /// </summary>
    /// <seealso cref="IInputValuesProvider" />
    internal sealed class NullValuesProvider : IInputValuesProvider
    {
        /// <summary>
        /// Gets the input data file path.
        /// </summary>
        public string InputDataFilePath => string.Empty;

        /// <inheritdoc />
        public void ClearLastValues()
        {
        }

        /// <inheritdoc />
        public void UpdateLastValues(long frameId, IDictionary<ProbeValueId, ComputedValue> valuesToUpdate)
        {
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
