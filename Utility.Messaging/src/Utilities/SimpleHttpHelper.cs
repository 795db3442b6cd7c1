/*
 * Writes minimal HTTP/1.1 responses with an HTML body straight to a stream. TrySendHtmlFileAsync
 * serves a UTF-8 file as 200 or, on any failure, an error page as 500, and SendNotFound sends an
 * empty 404. Both go through SendHttpResponseAsync, which writes the header block built by
 * GetHttpHeaders followed by the body bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Utility.Messaging.Utilities
{
  /// <summary>
  /// Http Headers:
  /// https://stackoverflow.com/questions/48998890/http-get-request-from-browser
  /// https://datacadamia.com/web/http/header/headers/
  /// https://developer.mozilla.org/en-US/docs/Web/HTTP/Headers
  /// 
  /// Http responses:
  /// https://stackoverflow.com/questions/3313348/testing-a-http-server-by-using-telnet
  /// </summary>
  internal static class SimpleHttpHelper
  {
    public static async Task TrySendHtmlFileAsync(Stream stream, string htmlFilePath) // may throw IOException
    {
      try
      {
        // A missing path or file is thrown into the catch below, so the client gets a 500 page
        // carrying this message instead of an exception escaping.
        if (htmlFilePath == null) throw new InvalidOperationException("There is no HTML file specified.");
        if (!File.Exists(htmlFilePath)) throw new InvalidOperationException("File not found: " + htmlFilePath);

        // Read the HTML content from the file
        string htmlContent = File.ReadAllText(htmlFilePath, Encoding.UTF8);

        await SendHttpResponseAsync(HttpStatus.Ok, htmlContent, stream).ConfigureAwait(false);
      }
      catch (Exception exception) // send exception message back to the client browser
      {
        string html = "<html><body><h1>500 Internal Server Error</h1><pre>" +
                      exception.Message + "</pre></body></html>";

        // If writing this error response fails too, that exception is not caught and reaches the
        // caller.
        await SendHttpResponseAsync(HttpStatus.Error, html, stream).ConfigureAwait(false);
      }
    }

    public static async Task SendNotFound(Stream stream)
    {
      await SendHttpResponseAsync(HttpStatus.NotFound, string.Empty, stream).ConfigureAwait(false);
    }

    private static async Task SendHttpResponseAsync(HttpStatus status, string html, Stream stream)
    {
      // Get the HTTP response header
      byte[] body = Encoding.UTF8.GetBytes(html); // returns byte array with decoded bytes
      // Content-Length must be the UTF-8 byte count, not the character count: "é" is one character
      // but two bytes.
      string header = GetHttpHeaders(status, body.Length);
      byte[] headerBytes = Encoding.ASCII.GetBytes(header);

      // The header goes out first, ending with its blank line, and the body follows unchanged.
      await stream.WriteAsync(headerBytes, 0, headerBytes.Length).ConfigureAwait(false);
      await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
    }

    private static string GetHttpHeaders(HttpStatus status, int bodyLength)
    {
      string statusCode;
      switch (status)
      {
        case HttpStatus.Ok:
          statusCode = "HTTP/1.1 200 OK\r\n";
          break;
        case HttpStatus.NotFound:
          statusCode = "HTTP/1.1 404 Not Found\r\n";
          break;
        case HttpStatus.Error:
          statusCode = "HTTP/1.1 500 Internal Server Error\r\n";
          break;
        default:
          throw new ArgumentOutOfRangeException(nameof(status), status, null);
      }

      return statusCode +
             "Content-Type: text/html; charset=utf-8\r\n" +
             string.Format("Content-Length: {0}\r\n", bodyLength) +
             "Connection: close\r\n" + // tell the client browser to close the connection immediately
             "\r\n"; //end of headers
    }
  }
}
