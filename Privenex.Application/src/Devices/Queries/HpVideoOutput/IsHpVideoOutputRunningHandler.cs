/*
 * Reports whether the output device named "HP Video" is running by handing that name to the base
 * handler, which resolves the device through the locator and reads its IsRunning flag.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.HpVideoOutput;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.HpVideoOutput
{
  public class IsHpVideoOutputRunningHandler :
    IsDeviceOutputRunningHandler,
    IQueueableRequestHandler<IsHpVideoOutputRunning, bool>
  {
    public IsHpVideoOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
      : base(outputDeviceLocator)
    {
    }

    public Task<bool> Handle(IsHpVideoOutputRunning request, CancellationToken cancellationToken)
    {
      return Handle("HP Video");
    }
  }
}
