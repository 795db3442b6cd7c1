/*
 * MediatR query asking whether light control runs for the device chosen by an index; the index is
 * not range-checked.
 */
using MediatR;

namespace Privenex.Application.Requests.Devices.Queries.LightControl;

public class IsLightControlRunning : IRequest<bool>
{
    public IsLightControlRunning(int deviceIndex)
    {
	    DeviceIndex = deviceIndex;
    }

	public int DeviceIndex { get; }
}
