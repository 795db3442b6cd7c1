/*
 * MediatR request with no data or result that asks for markers to be detected.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class DetectMarkers : IRequest
{
	public DetectMarkers()
	{
	}
}
