/*
 * Wraps a SerialPort's base stream, forwards every member to it and adds a write deadline. Each
 * Write arms a one-shot timer for the port's WriteTimeout scaled by 1.1. If the write is still
 * running when the timer fires, the port's output buffer is discarded. Writes run through
 * _writeTryLock.RunOne, and the timer is disarmed in a finally block. Once the stream is disposed,
 * the timer helpers and the callback return without acting.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Threading;
using Utils.Common;
using GalriNor.Types.Utilities;
using Utils.Logger;

namespace Utility.Messaging.Serial
{
    public class WTimeoutSerialStream : Stream
    {
        /// <summary>
        /// For example, a WriteTimeout of 500 ms gives a deadline of 550 ms.
        /// </summary>
        private const double WriteTimeoutFactor = 1.1d;

        private readonly SerialPort _port;
        private readonly SlimTryLock _writeTryLock = new SlimTryLock();
        private readonly Timer _writeCancellationTimer;
        private volatile bool _isDisposed;

        public WTimeoutSerialStream(SerialPort port)
        {
            _port = port;
            // A timer built from only a callback starts out stopped; ScheduleWriteCancellation
            // arms it for each write.
            _writeCancellationTimer = new Timer(OnWriteCancellationOccurred);
        }

        private int WriteTimeoutMs
        {
            get
            {
                // A negative port timeout (such as SerialPort.InfiniteTimeout, -1) rounds to a
                // negative value; a non-positive value gives Timeout.Infinite below, so no deadline is set.
                var t = (int) Math.Round(_port.WriteTimeout * WriteTimeoutFactor);
                return t <= 0 ? Timeout.Infinite : t;
            }
        }

        private Stream Source => _port.BaseStream;

        public override bool CanRead => Source.CanRead;

        public override bool CanSeek => Source.CanSeek;

        public override bool CanWrite => Source.CanWrite;

        public override long Length => Source.Length;

        public override long Position
        {
            get => Source.Position;
            set => Source.Position = value;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return Source.Read(buffer, offset, count);
        }

        /// <summary>
        /// Runs on a thread-pool thread while the write is blocked, and returns early once the
        /// stream has been disposed.
        /// </summary>
        private void OnWriteCancellationOccurred(object state)
        {
            if (_isDisposed)
                return;

            _port.DiscardOutBuffer();
        }

        private void ScheduleWriteCancellation()
        {
            if (_isDisposed)
                return;

            // A period of Timeout.Infinite makes the timer fire at most once for each arming.
            _writeCancellationTimer.Change(WriteTimeoutMs, Timeout.Infinite);
        }

        private void StopScheduledWriteCancellation()
        {
            if (_isDisposed)
                return;

            _writeCancellationTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _writeTryLock.RunOne(() =>
                                 {
                                     ScheduleWriteCancellation();
                                     try
                                     {
                                         Source.Write(buffer, offset, count);
                                     }
                                     finally
                                     {
                                         // Disarming in finally keeps one write's deadline from
                                         // running on into the next write, also when Source.Write
                                         // throws.
                                         StopScheduledWriteCancellation();
                                     }
                                 });
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return Source.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            Source.SetLength(value);
        }

        public override void Flush()
        {
            Source.Flush();
        }

        /// <summary>
        /// The port itself is not closed here. Disposal only releases the timer and empties both
        /// port buffers, swallowing any failure. The flag is set whether disposing is true or
        /// false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        _writeCancellationTimer.Dispose();
                        _port.DiscardInBuffer();
                        _port.DiscardOutBuffer();
                    }
                    catch
                    {
                        // ignore
                    }
                }

                _isDisposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
