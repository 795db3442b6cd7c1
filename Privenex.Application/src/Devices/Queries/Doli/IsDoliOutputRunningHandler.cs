/*
 * Reports whether the output device named "DOLI" is running, delegating to the base handler that
 * resolves the device by that name and returns its IsRunning flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.Doli;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.Doli
{
  public class IsDoliOutputRunningHandler :
    IsDeviceOutputRunningHandler,
    IQueueableRequestHandler<IsDoliOutputRunning, bool>
  {
    public IsDoliOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
      : base(outputDeviceLocator)
    {
    }

    public Task<bool> Handle(IsDoliOutputRunning request, CancellationToken cancellationToken)
    {
      return Handle("DOLI");
    }
  }
}
