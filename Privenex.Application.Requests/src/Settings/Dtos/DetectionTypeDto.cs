namespace Privenex.Application.Requests.Settings.Dtos
{
    /// <summary>
    /// How probes are detected. The first two match the stored default detection type by value.
    /// </summary>
    public enum DetectionTypeDto
    {
        CircleMarker,
        SpecimenAi,
        CirclePair
    }
}
