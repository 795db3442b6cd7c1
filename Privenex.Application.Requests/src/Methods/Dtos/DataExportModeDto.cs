/*
 * Chooses whether and when data export flushes; Off is the zero default.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum DataExportModeDto
{
    Off,
    EveryTimeMomentFlush,
    PostponedFlush
}
