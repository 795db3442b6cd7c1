/*
 * Reports whether the output device named "Privenex API" is running by passing that name to the
 * base handler, which resolves the device through the locator and reads IsRunning.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.PrivenexApi;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.PrivenexApi
{
  public class IsPrivenexOutputRunningHandler :
    IsDeviceOutputRunningHandler,
    IQueueableRequestHandler<IsPrivenexOutputRunning, bool>
  {
    public IsPrivenexOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
      : base(outputDeviceLocator)
    {
    }

    public Task<bool> Handle(IsPrivenexOutputRunning request, CancellationToken cancellationToken)
    {
      return Handle("Privenex API");
    }
  }
}
