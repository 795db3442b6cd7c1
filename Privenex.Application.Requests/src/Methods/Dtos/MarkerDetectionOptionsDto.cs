/*
 * Marker detection settings that extend the probe detection options with a circle diameter, a
 * search distance multiplier and two flags.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public class MarkerDetectionOptionsDto : ProbeDetectionOptionsDto
{
    public double CircleDiameter { get; set; }
    public int SearchDistanceMultiplier { get; set; }
    public bool LowContrast { get; set; }
    public bool MaintainsL0 { get; set; }
}
