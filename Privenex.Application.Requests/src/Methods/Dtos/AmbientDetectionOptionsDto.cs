/*
 * Mutable ambient detection settings: whether to detect by ambient lighting, plus a shutter time.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
	public class AmbientDetectionOptionsDto
	{
		public bool DetectByAmbientLighting { get; set; }

		public double AmbientDetectionShutterMs { get; set; }
	}
}
