/*
 * Shared base for the output-running queries: derived handlers pass a device name to Handle, which
 * resolves that device through the locator delegate and returns its IsRunning value.
 */
using System.Threading.Tasks;
using Privenex.Domain.Devices;

namespace Privenex.Application.Devices.Queries
{
  public abstract class IsDeviceOutputRunningHandler
  {
    private readonly OutputDeviceLocator _outputDeviceLocator;

    protected IsDeviceOutputRunningHandler(OutputDeviceLocator outputDeviceLocator)
    {
      _outputDeviceLocator = outputDeviceLocator;
    }

    protected Task<bool> Handle(string deviceName)
    {
      return Task.FromResult(_outputDeviceLocator(deviceName).IsRunning);
    }
  }
}
