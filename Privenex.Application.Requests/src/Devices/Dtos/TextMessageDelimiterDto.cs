/*
 * Chooses the line ending for text messages. The display names show the escape sequences
 * literally, as in LF (\n).
 */
using System.ComponentModel.DataAnnotations;

namespace Privenex.Application.Requests.Devices.Dtos;

public enum TextMessageDelimiterDto
{
    [Display(Name = "LF (\\n)")]
    LineFeed,
    [Display(Name = "CR (\\r)")]
    CarriageReturn,
    [Display(Name = "CRLF (\\r\\n)")]
    CarriageReturnLineFeed
}
