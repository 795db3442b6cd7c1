/*
 * Builds an IValuesProvider for the given custom value types from a file path.
 */
using System.Collections.Generic;

using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.Values;

namespace Privenex.Domain.Scripts;

public interface IRecordedCustomValuesProviderFactory
{
    IValuesProvider TryCreate(IReadOnlyCollection<ProbeValueId> customValueTypes, string customValuesFilePath);
}
