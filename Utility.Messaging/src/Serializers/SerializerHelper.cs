/*
 * Extension that disposes an I/O object and swallows any exception derived from Exception. Each
 * caught kind is logged: TimeoutException and InvalidOperationException at Info, all others at
 * Warn. Nothing is logged when log is null.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Net.WebSockets;
using Utils.Logger;

namespace Utility.Messaging.Serializers
{
    public static class SerializerHelper
    {
        public static void DisposeIoObjectSafely(this IDisposable ioObject, ILogger log)
        {
            try
            {
                // A null ioObject throws NullReferenceException here, which the last catch logs
                // and swallows.
                ioObject.Dispose();
            }
            catch (SocketException ex)
            {
                log?.Warn("I/O object dispose caused an unexpected SocketException: " + ex.Message);
            }
            catch (WebSocketException ex)
            {
                log?.Warn("I/O object dispose caused an unexpected WebSocketException: " + ex.Message);
            }
            catch (TimeoutException)
            {
                log?.Info("Stream writer failed to flush the stream within timeout, most likely because the server disconnected.");
            }
            catch (InvalidOperationException)
            {
                log?.Info("Dispose called at the same time a read/write operation is being performed.");
            }
            catch (Exception ex)
            {
                log?.Warn("I/O object dispose caused an unexpected unknown exception: " + ex.Message);
            }
        }
    }
}
