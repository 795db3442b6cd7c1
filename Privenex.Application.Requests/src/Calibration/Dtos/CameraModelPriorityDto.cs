/*
 * Three criteria for picking a camera model: resolution, model name or ID.
 */
namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum CameraModelPriorityDto
    {
        MatchingResolution,
        MatchingModelName,
        MatchingId,
    }
}
