/*
 * Settable tracker options: point prediction over spatial points and history frames, outlier
 * correction and a velocity threshold in pixels per frame; no ranges are enforced.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public class TensileTrackerOptionsDto
{
	public bool PointPredictionEnabled { get; set; }
	public int SpatialPoints { get; set; }
	public int TemporalHistoryFrames { get; set; }
	public int ProbativePeriod { get; set; }
	public bool OutlierCorrectionEnabled { get; set; }
	public double VelocityThresholdPxPerFrame { get; set; }
}
