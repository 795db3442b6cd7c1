using System;

namespace Privenex.Domain.Persistence.Exporters.Writers
{
    /// <summary>
    /// Writes the fields of one exported file line by line.
    /// </summary>
    internal interface IFileWriter : IDisposable
    {
        void WriteField(string str);

        void WriteField(double? nullableDouble);

        void WriteField(bool boolValue);

        void WriteEndLine();
    }
}
