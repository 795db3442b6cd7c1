/*
 * Finds attached hardware for the requested device-type flags and returns one info DTO per device,
 * then logs a summary for each requested type. Advantech input and output boards are listed
 * directly, and a failure while listing them becomes an error entry instead of an exception.
 * Serial devices are found in three passes. The first pass asks running output devices that report
 * a COM connection. The second takes connected light controllers from the manager. The last probes
 * each remaining operating-system port with a short timeout. Ports identified in the first two
 * passes are not probed again.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Privenex.Application.Requests.Devices.Dtos;
using Privenex.Application.Requests.Devices.Services;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Devices;
using Privenex.Domain.Devices.LightControl;
using AutoMapper;
using Utils.Logger;

namespace Privenex.Application.Devices.Services
{
    public class DeviceDetectionService : IDeviceDetectionService
    {
        private readonly OutputDeviceLocator _deviceLocator;
        /// <summary>
        /// Provides the light controller count, the connection state and info by index, and the
        /// probing of a port for a light controller.
        /// </summary>
        private readonly ILightControlDeviceManager _lightControlDeviceManger;
        private readonly IMapper _mapper;
        /// <summary>
        /// The time limit in milliseconds passed to each pulse generator and light controller
        /// probe. Ports and probes are awaited one after another, so the total time grows with
        /// every port that is not recognised.
        /// </summary>
        private const int TimeoutMs = 500;
        private static readonly ILogger Log = LogManager.GetLogger(typeof(DeviceDetectionService));

        public DeviceDetectionService(
            OutputDeviceLocator deviceLocator,
            ILightControlDeviceManager lightControlDeviceManger,
            IMapper mapper)
        {
            _deviceLocator = deviceLocator;
            _lightControlDeviceManger = lightControlDeviceManger;
            _mapper = mapper;
        }

        /// <summary>
        /// deviceType is a flags value that defaults to All. The returned list includes error
        /// entries, but the logged summary ignores them.
        /// </summary>
        public async Task<IReadOnlyList<DeviceInfoDto>> GetAvailableDevicesAsync(
            DetectionDeviceTypeDto deviceType = DetectionDeviceTypeDto.All)
        {
            // With None, no branch below would select anything, so the call is rejected instead of
            // returning an empty list.
            if (deviceType == DetectionDeviceTypeDto.None)
            {
                throw new ArgumentException("Device type cannot be None.", nameof(deviceType));
            }

            var availableDevices = new List<DeviceInfoDto>();

            if (deviceType.HasFlag(DetectionDeviceTypeDto.AdvantechInput))
            {
                try
                {
                    var ptaBoardInfos = AdvantechInputDevice.GetAvailableDevices();
                    // If listing fails, the catch records a single error entry tagged with the
                    // board type and the exception, and detection of the other types still goes
                    // ahead.
                    availableDevices.AddRange(ptaBoardInfos.Select(d => _mapper.Map<AdvantechInputDeviceInfoDto>(d)));
                }
                catch (Exception e)
                {
                    availableDevices.Add(new ErrorDeviceInfoDto(
                        "Analog Input",
                        DetectionDeviceTypeDto.AdvantechInput,
                        e));
                }
            }

            if (deviceType.HasFlag(DetectionDeviceTypeDto.AdvantechOutput))
            {
                try
                {
                    var ptaBoardInfos = AdvantechOutputDevice.GetAvailableDevices();
                    availableDevices.AddRange(ptaBoardInfos.Select(d => _mapper.Map<AdvantechOutputDeviceInfoDto>(d)));
                }
                catch (Exception e)
                {
                    availableDevices.Add(new ErrorDeviceInfoDto(
                        "Advantech DAQ",
                        DetectionDeviceTypeDto.AdvantechOutput,
                        e));
                }
            }

            // Any one of the three serial flags runs every pass, because a port's type is known
            // only after it has been identified. Each result is then kept only if deviceType
            // contains its own Type.
            if (deviceType.HasFlag(DetectionDeviceTypeDto.ComPortDevice) || deviceType.HasFlag(DetectionDeviceTypeDto.PulseGen) ||
                deviceType.HasFlag(DetectionDeviceTypeDto.LightControl))
                // COM port devices
            {
                // Collects the ports identified in the first two passes, including ports whose
                // type was not requested, so that the final probing pass skips them.
                var detectedPortNames = new List<string>();
                foreach (var deviceName in OutputDeviceNames.GetAllNames())
                {
                    var device = _deviceLocator(deviceName);
                    // Only running devices that implement the detectable interface and report a
                    // COM connection are asked. Their info comes from the device object rather
                    // than from probing the port.
                    if (device is ISerialDetectableOutputDevice detectableDevice && device.IsRunning && detectableDevice.IsConnectedViaComPort)
                    {
                        SerialDeviceInfo deviceInfo = detectableDevice.GetDeviceInfo();
                        // Only pulse generator and COM port infos are mapped. Any other
                        // SerialDeviceInfo subtype gives null and is dropped, and its port stays
                        // open for the probing pass.
                        SerialDeviceInfoDto deviceInfoDto = deviceInfo switch
                        {
                            PulseGenOutputDeviceInfo pulseGenDevice => _mapper.Map<PulseGenOutputDeviceInfoDto>(pulseGenDevice),
                            ComPortDeviceInfo comPortDevice => _mapper.Map<ComPortDeviceInfoDto>(comPortDevice),
                            _ => null
                        };

                        // The duplicate check looks only at serial entries already in the result
                        // list, not at detectedPortNames.
                        if (deviceInfoDto != null && !availableDevices.OfType<SerialDeviceInfoDto>().Any(d => d.PortName == deviceInfoDto.PortName))
                        {
                            detectedPortNames.Add(deviceInfoDto.PortName);

                            // A port is marked as detected even when its type is filtered out. For
                            // example, with only ComPortDevice requested, a device whose Type is
                            // PulseGen is not returned, and its port also never appears as a plain
                            // COM port.
                            if (deviceType.HasFlag(deviceInfoDto.Type))
                            {
                                availableDevices.Add(deviceInfoDto);
                            }
                        }
                    }
                }

                // Light controllers are addressed by index from 0 to Count minus 1. Only the
                // connected ones are asked for their info.
                foreach (LightControlDeviceInfo lcDeviceInfo in
                         from deviceId in Enumerable.Range(0, _lightControlDeviceManger.Count)
                         where _lightControlDeviceManger.IsConnected(deviceId)
                         select _lightControlDeviceManger.GetDeviceInfo(deviceId))
                {
                    LightControlDeviceInfoDto deviceInfoDto = _mapper.Map<LightControlDeviceInfoDto>(lcDeviceInfo);

                    if (!availableDevices.OfType<SerialDeviceInfoDto>().Any(d => d.PortName == deviceInfoDto.PortName))
                    {
                        detectedPortNames.Add(deviceInfoDto.PortName);

                        if (deviceType.HasFlag(deviceInfoDto.Type))
                        {
                            availableDevices.Add(deviceInfoDto);
                        }
                    }
                }

                // Distinct removes repeated names and Except removes ports that were already
                // identified. For example, if the OS reports COM1, COM3 and COM3 and COM1 was
                // found earlier, only COM3 is probed, and only once.
                var undetectedPortNames = SerialPort.GetPortNames().Distinct().Except(detectedPortNames).ToList();
                foreach (string portName in undetectedPortNames)
                {
                    // Each port is probed to completion before the next one starts.
                    DeviceInfoDto deviceInfoDto = await DetectSerialDeviceAsync(deviceType, portName);
                    // A null result means the port matched nothing that was requested. A non-null
                    // result is still filtered by its Type.
                    if (deviceInfoDto is { } && deviceType.HasFlag(deviceInfoDto.Type))
                    {
                        availableDevices.Add(deviceInfoDto);
                    }
                }
            }

            // Error entries are left out here, so a board type whose listing failed is logged as
            // not detected.
            Dictionary<DetectionDeviceTypeDto, List<DeviceInfoDto>> detectedDevicesByType = availableDevices
                .Where(d => d is not ErrorDeviceInfoDto)
                .GroupBy(d => d.Type)
                .ToDictionary(g => g.Key, g => g.ToList());

            // Keeps every individual enum value that deviceType contains. None and All are
            // excluded so that the summary has one line per real type.
            List<DetectionDeviceTypeDto> flags =
                Enum.GetValues(typeof(DetectionDeviceTypeDto)).Cast<DetectionDeviceTypeDto>()
                    .Where(t => t switch
                    {
                        DetectionDeviceTypeDto.None => false,
                        DetectionDeviceTypeDto.All => false,
                        _ => deviceType.HasFlag(t)
                    }).ToList();

            var logOutputs = new List<string>();
            foreach (DetectionDeviceTypeDto type in flags)
            {
                // For example, two pulse generators named A and B give "Detected 2 PulseGens: A;
                // B.", and a requested type with no devices gives "No LightControls were
                // detected."
                if (detectedDevicesByType.TryGetValue(type, out List<DeviceInfoDto> devices) && devices.Count > 0)
                {
                    string deviceNames = string.Join("; ", devices.Select(d => d.Name));
                    logOutputs.Add(
                        $"Detected {devices.Count} {type}{(devices.Count > 1 ? "s" : "")}: {deviceNames}.");
                }
                else
                {
                    logOutputs.Add($"No {type}s were detected.");
                }
            }

            // The whole summary is written as a single log entry, with one line per type.
            Log.Info(string.Join("\n", logOutputs));

            return availableDevices;
        }

        /// <summary>
        /// Probes one port, trying a pulse generator first and then a light controller; a port
        /// answering neither becomes a plain COM port entry only when ComPortDevice is requested,
        /// otherwise null.
        /// </summary>
        private async Task<DeviceInfoDto> DetectSerialDeviceAsync(
            DetectionDeviceTypeDto deviceType,
            string portName)
        {
            // ComPortDevice also triggers the probes so a recognised device is reported by its real
            // type instead of as a bare port.
            if (deviceType.HasFlag(DetectionDeviceTypeDto.PulseGen) || deviceType.HasFlag(DetectionDeviceTypeDto.ComPortDevice))
            {
                // ConfigureAwait(false) lets the rest of this method resume on any thread. Nothing
                // after the await needs the caller's context, because the method only maps and
                // returns.
                PulseGenOutputDeviceInfo pulseGenDeviceInfo =
                    await PulseGenOutputDevice.TryDetectAsync(portName, TimeoutMs).ConfigureAwait(false);
                if (pulseGenDeviceInfo is not null)
                {
                    return _mapper.Map<PulseGenOutputDeviceInfoDto>(pulseGenDeviceInfo);
                }
            }

            if (deviceType.HasFlag(DetectionDeviceTypeDto.LightControl) || deviceType.HasFlag(DetectionDeviceTypeDto.ComPortDevice))
            {
                LightControlDeviceInfo deviceInfo =
                    await _lightControlDeviceManger.TryDetectDeviceAsync(portName, TimeoutMs).ConfigureAwait(false);
                if (deviceInfo is not null)
                {
                    return _mapper.Map<LightControlDeviceInfoDto>(deviceInfo);
                }
            }

            return deviceType.HasFlag(DetectionDeviceTypeDto.ComPortDevice) ? new ComPortDeviceInfoDto(portName, portName) : null;
        }
    }
}
