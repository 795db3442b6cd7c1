/*
 * MediatR notification, delivered to every registered handler, that carries only whether edges are
 * detected by ambient lighting.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Notifications
{
	public class AmbientDetectionOptionsChanged : INotification
	{
		public AmbientDetectionOptionsChanged(bool areEdgesDetectedByAmbientLighting)
			=> AreEdgesDetectedByAmbientLighting = areEdgesDetectedByAmbientLighting;

		public bool AreEdgesDetectedByAmbientLighting { get; }
	}
}
