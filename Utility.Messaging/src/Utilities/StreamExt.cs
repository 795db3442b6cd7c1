/*
 * Fills a buffer range completely from a stream, looping because a single Read or ReadAsync call
 * may return fewer bytes than asked. A read of zero means the stream ended and throws
 * EndOfStreamException with the requested and received counts. A count of zero returns without
 * reading.
 */
using System.IO;
using System.Threading.Tasks;

namespace Utility.Messaging.Utilities
{
  // Helper methods for System.IO.Stream class
  public static class StreamExt
  {
    public static void ReadExactly(this Stream stream, byte[] buffer, int offset, int count)
    {
      int totalRead = 0;
      while (totalRead < count)
      {
        int read = stream.Read(buffer, offset + totalRead, count - totalRead);
        if (read == 0)
        {
          throw new EndOfStreamException(string.Format("Unable to read {0} bytes; only {1} bytes available.", count, totalRead));
        }
        totalRead += read;
      }
    }

    public static async Task ReadExactlyAsync(this Stream stream, byte[] buffer, int offset, int count)
    {
      int totalRead = 0;
      while (totalRead < count)
      {
        int read = await stream.ReadAsync(buffer, offset + totalRead, count - totalRead).ConfigureAwait(false);
        if (read == 0)
        {
          throw new EndOfStreamException(string.Format("Unable to read {0} bytes; only {1} bytes available.", count, totalRead));
        }
        totalRead += read;
      }
    }
  }
}
