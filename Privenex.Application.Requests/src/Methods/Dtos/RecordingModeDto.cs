/*
 * Chooses the recording mode; Off is the zero default.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum RecordingModeDto
{
    Off,
    Temporary,
    PostProcessing
}
