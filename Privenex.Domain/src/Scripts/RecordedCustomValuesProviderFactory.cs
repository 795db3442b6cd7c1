/*
 * Picks where recorded custom values come from: a TSV-backed RecordedValuesProvider when the file
 * exists, otherwise a NullValuesProvider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Scripts
{
    internal class RecordedCustomValuesProviderFactory : IRecordedCustomValuesProviderFactory
    {
        private readonly ITsvDataFileFactory _tsvDataFileFactory;

        public RecordedCustomValuesProviderFactory(ITsvDataFileFactory tsvDataFileFactory)
        {
            _tsvDataFileFactory = tsvDataFileFactory;
        }

        public IValuesProvider TryCreate(IReadOnlyCollection<ProbeValueId> customValueTypes, string customValuesFilePath)
        {
            // A single non-custom entry rejects the whole set before the file is checked; an empty
            // set passes.
            if (customValueTypes.Any(val => !val.IsCustomValue))
            {
                throw new ArgumentException("One or more value types are not custom.", nameof(customValueTypes));
            }

            // File.Exists returns false for a null or empty path, so such paths fall back to
            // NullValuesProvider instead of throwing.
            return File.Exists(customValuesFilePath)
                ? (IInputValuesProvider)new RecordedValuesProvider(customValueTypes, _tsvDataFileFactory, customValuesFilePath)
                : new NullValuesProvider()
                    ;
        }
    }
}
