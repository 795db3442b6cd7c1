/*
 * Mutable counts from a high-speed record: stored time moments and lost images.
 */
namespace Privenex.Application.Requests.Cameras.Dtos
{
	public class HighSpeedRecordStatisticsDto
	{
		public int StoredTimeMomentCount { get; set; }
		public int LostImageCount { get; set; }
	}
}
