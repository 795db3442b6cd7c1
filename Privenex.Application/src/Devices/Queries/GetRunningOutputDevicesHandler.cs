/*
 * Lists the currently running output devices as DTOs. The injected device array is filtered on
 * IsRunning, and each remaining device is classified as analog, incremental or digital by the
 * interfaces it implements. Its channels become channel DTOs, with incremental channels carrying
 * their increment size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Queries;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Utility.QueueableRequest;

namespace Privenex.Application.Devices.Queries
{
  public class 
    GetRunningOutputDevicesHandler :
      IQueueableRequestHandler<GetRunningOutputDevices, IReadOnlyList<OutputDeviceDto>>
  {
    private readonly IOutputDevice[] _outputDevices;

    public GetRunningOutputDevicesHandler(IOutputDevice[] outputDevices)
    {
      _outputDevices = outputDevices;
    }

    public Task<IReadOnlyList<OutputDeviceDto>> Handle(GetRunningOutputDevices request, CancellationToken cancellationToken)
    {
      if (request == null)
        throw new ArgumentNullException(nameof(request));

      // ToList forces the lazy GetDtos iterator to run now, so the list reflects IsRunning at the
      // moment of the call.
      var result = GetDtos(_outputDevices.Where(o => o.IsRunning)).ToList();
      return Task.FromResult<IReadOnlyList<OutputDeviceDto>>(result);
    }

    private static IEnumerable<OutputDeviceDto> GetDtos(IEnumerable<IOutputDevice> devices)
    {
      foreach (var d in devices)
      {
        // Analog is tested before incremental, so a device implementing both interfaces is
        // reported as Analog; one implementing neither stays Digital.
        var type = OutputDeviceType.Digital;
        if (d is IAnalogOutputDevice)
          type = OutputDeviceType.Analog;
        else if (d is IIncrementalOutputDevice)
          type = OutputDeviceType.Incremental;

        yield return new OutputDeviceDto
        {
          DeviceName = d.Name,
          Description = d.Description,
          ChannelNames = d.Channels.Select(GetChannelDto).ToList(),
          DeviceType = type
        };
      }
    }

    private static OutputChannelDto GetChannelDto(IOutputChannel channel)
    {
      // Incremental channels get the derived DTO with IncrementSize; every other channel gets only
      // its name.
      if (channel is IIncrementalOutputChannel incrementalOutputChannel)
      {
        return new IncrementalOutputChannelDto
        {
          Name = incrementalOutputChannel.Name,
          IncrementSize = incrementalOutputChannel.IncrementSize
        };
      }

      return new OutputChannelDto {Name = channel.Name};
    }
  }
}
