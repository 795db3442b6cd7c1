/*
 * Reports whether the output device named "Mercury RT" is running by passing that name to the base
 * handler, which resolves the device through the locator and reads IsRunning.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.MercuryRT;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.MercuryRt
{
  public class IsMercuryRtOutputRunningHandler :
    IsDeviceOutputRunningHandler,
    IQueueableRequestHandler<IsMercuryRtOutputRunning, bool>
  {
    public IsMercuryRtOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
      : base(outputDeviceLocator)
    {
    }

    public Task<bool> Handle(IsMercuryRtOutputRunning request, CancellationToken cancellationToken)
    {
      return Handle("Mercury RT");
    }
  }
}
