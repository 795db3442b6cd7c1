/*
 * Command with no result carrying the method ID and a 3D flag used to set up the high-speed
 * recorder; neither value is checked.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class InitializeHighSpeedRecorder : IRequest
{
	public InitializeHighSpeedRecorder(string methodId, bool is3D)
    {
	    MethodId = methodId;
	    Is3D = is3D;
    }

	public string MethodId { get; }
	public bool Is3D { get; }
}
