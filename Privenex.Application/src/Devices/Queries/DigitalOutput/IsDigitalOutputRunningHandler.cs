/*
 * Reports whether the output device named "Digital Output" is running by passing that name to the
 * shared base handler, which resolves the device through the locator and reads IsRunning.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Queries.DigitalOutput;
using Privenex.Domain.Devices;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries.DigitalOutput
{
  public class
    IsDigitalOutputRunningHandler :
      IsDeviceOutputRunningHandler,
      IQueueableRequestHandler<IsDigitalOutputRunning, bool>
  {
    public IsDigitalOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
      : base(outputDeviceLocator)
    {
    }

    public Task<bool> Handle(IsDigitalOutputRunning request, CancellationToken cancellationToken)
    {
      return Handle("Digital Output");
    }
  }
}
