/*
 * Reads text lines from a serial port until one maps to a known message, logging and skipping each
 * line that does not.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Utility.Messaging.Common;
using Utility.Messaging.Serial;
using Utility.Messaging.Serializers;

namespace Utility.Messaging.Protocols.PixConnect
{
    public class PixConnectMessageSerializer : TextMessageSerializer
    {
        private readonly ISerialPort _serialPort;

        public PixConnectMessageSerializer(Stream stream, ITextMessageMapper messageMapper, ISerialPort serialPort)
            : base(stream, messageMapper)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        /// <summary>
        /// The read runs synchronously on the caller's thread, so an exception from ReadInternal is
        /// thrown here rather than carried in a faulted task.
        /// </summary>
        public override Task<SerializationMessage> ReadAsync()
        {
            return Task.FromResult(ReadInternal());
        }

        protected override SerializationMessage ReadInternal()
        {
            while (true)
            {
                // Lines come from the serial port, not from the stream given to the base
                // constructor.
                string read = _serialPort.ReadLine();
                if (TryMapTextToMessage(read, out var mapped))
                {
                    return mapped;
                }

                Log?.Info("Received text '" + read + "' did not map to any known message, waiting for another one.");
            }

            // ReSharper disable once FunctionNeverReturns; will return via exception
        }
    }
}
