/*
 * Recording mode plus an optional frame rate that stays null when unset.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class RecordingConfigDto
    {
        public RecordingModeDto RecordingMode { get; set; }
        public double? RecordingFps { get; set; }
    }
}
