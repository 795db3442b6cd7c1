/*
 * Opens TSV writers, with a chosen decimal separator and flush flag, and TSV readers, by file
 * path.
 */
namespace Privenex.Domain.Utilities;

public interface ITsvDataFileFactory
{
    ITsvValuesWriter CreateWriter(string filePath, string decimalSeparator, bool flushEveryLine);

    ITsvValuesReader CreateReader(string filePath);
}
