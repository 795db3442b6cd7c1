/*
 * Creates TSV value readers and writers for a file path, rejecting a null path; each returned
 * object opens the file on creation and must be disposed to release it.
 */
using System;
using Privenex.Domain.Utilities;

namespace Privenex.Domain.Persistence.Utility
{
    internal class TsvDataFileFactory : ITsvDataFileFactory
    {
        public ITsvValuesWriter CreateWriter(string filePath, string decimalSeparator, bool flushEveryLine)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            return new TsvValuesWriter(filePath, decimalSeparator, flushEveryLine);
        }

        public ITsvValuesReader CreateReader(string filePath)
        {
            if (filePath == null)
                throw new ArgumentNullException(nameof(filePath));

            return new TsvValuesReader(filePath);
        }
    }
}
