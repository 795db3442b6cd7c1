/*
 * Serializes objects of type T with MessagePack one after another into a file it creates or
 * overwrites; Flush forces buffered bytes to disk and Dispose closes the file.
 */
using System;
using System.IO;
using MessagePack;

namespace Privenex.Domain.Persistence.Utility
{
    internal sealed class BinaryDataWriter<T> : IDisposable where T:class
    {
        private readonly FileStream _stream;

        public BinaryDataWriter(string filePath)
        {
            // FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other
            // handles open it while writing continues.
            _stream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);            
        }
        
        public void Write(T data)
        {           
            MessagePackSerializer.Serialize(_stream, data);
        }

        public void Flush()
        {
            _stream.Flush(true);
        }

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
