/*
 * Reads a file of back-to-back MessagePack-serialized PointsRowData records and yields them one by
 * one. The constructor opens the file and keeps it open until Dispose. EnumerateEntries loads the
 * whole file into memory and then deserializes records from successive offsets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Privenex.Domain.Common;
using MessagePack;

namespace Privenex.Domain.Computation
{
    internal class PositionsImporter : IDisposable
    {
        private readonly FileStream _fileStream;

        public PositionsImporter(string filePath)
        {
            _fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        }

        /// <summary>
        /// This is an iterator, so nothing is read until the first MoveNext. Each new enumeration
        /// rewinds to position 0 and reads the file again.
        /// </summary>
        public IEnumerable<PointsRowData> EnumerateEntries()
        {
            var buffer = new byte[_fileStream.Length];

            int totalBytesRead = 0;
            _fileStream.Position = 0;

            while (totalBytesRead < buffer.Length)
            {
                int bytesRead = _fileStream.Read(
                    buffer,
                    totalBytesRead,
                    buffer.Length - totalBytesRead);

                // A zero-byte read means the stream ended early. Only the bytes read so far are
                // then decoded.
                if (bytesRead == 0)
                {
                    break;
                }

                totalBytesRead += bytesRead;
            }

            int index = 0;

            while (index < totalBytesRead)
            {
                var memory = buffer.AsMemory(index);
                var item = MessagePackSerializer.Deserialize<PointsRowData>(
                    memory,
                    out int bytesRead);

                yield return item;

                // The serializer reports how many bytes the record used, so the next record starts
                // right after it. For example, records of 40 and 52 bytes start at offsets 0 and
                // 40.
                index += bytesRead;
            }
        }

        public void Dispose()
        {
            _fileStream.Dispose();
        }
    }
}
