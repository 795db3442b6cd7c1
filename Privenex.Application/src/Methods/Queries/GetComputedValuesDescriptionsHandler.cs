/*
 * Answers a query for descriptions of every computed value of a realtime method, and gives a null
 * result when the request does not resolve to one. For each value id it gathers the output
 * mappings, the probe, the computed and input configs and any custom script, then builds a DTO
 * with unit, description, origin and availability. A value counts as available when its script
 * still exists, a required input has a licence feature and a running device with the named
 * channel, and every output channel it feeds is on a running device. The same Handle serves both
 * the queueable and the MediatR handler interfaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using MediatR;
using Sentinel.Licensing;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Queries
{
    public class GetComputedValuesDescriptionsHandler :
        IQueueableRequestHandler<GetComputedValuesDescription, List<ComputedValueDescriptionDto>>,
        IRequestHandler<GetComputedValuesDescription, List<ComputedValueDescriptionDto>>
    {
        private readonly IDomainApp _app;
        private readonly IIoDevice<IInputConfiguration, IInputChannel>[] _inputDevices;
        private readonly IIoDevice<IOutputConfiguration, IOutputChannel>[] _outputDevices;
        private readonly ICustomValueScriptRepository _scriptRepository;
        private readonly ILicenseManager _licenseManager;

        public GetComputedValuesDescriptionsHandler(IDomainApp app, IInputDevice[] inputDevices,
            IOutputDevice[] outputDevices, ICustomValueScriptRepository scriptRepository,
            ILicenseManager licenseManager)
        {
            _app = app;
            // OfType drops devices that do not implement the generic IIoDevice interface, so
            // values routed to such devices are reported as unavailable.
            _inputDevices = inputDevices.OfType<IIoDevice<IInputConfiguration, IInputChannel>>().ToArray();
            _outputDevices = outputDevices.OfType<IIoDevice<IOutputConfiguration, IOutputChannel>>().ToArray();
            _scriptRepository = scriptRepository;
            _licenseManager = licenseManager;
        }

        public Task<List<ComputedValueDescriptionDto>> Handle(GetComputedValuesDescription request,
            CancellationToken cancellationToken)
        {
            // An unresolved method yields null rather than an empty list, so callers must handle
            // null.
            if (!request.TryGetRealtimeMethodIdentity(_app, out RealtimeMethod method))
            {
                return Task.FromResult<List<ComputedValueDescriptionDto>>(null);
            }

            var valuesDescriptions = new List<ComputedValueDescriptionDto>();
            var computedValues = method.GetComputedValueTypes();

            for (int i = 0; i < computedValues.Length; i++)
            {
                var valueId = computedValues[i];
                // One value may feed several output channels; the device and channel lists are
                // built from the same ordered list, so index i pairs them, and IsValueAvailable
                // relies on that.
                var outputValues = method.OutputValues.Where(outputValue => outputValue.ProbeValueId == valueId)
                    .ToList();
                var associatedDevices = outputValues.Select(o => o.Id.DeviceName).ToList();
                var associatedChannels = outputValues.Select(o => o.Id.ChannelName).ToList();
                // Custom values have no probe; their ProbeId serves as the key in the script
                // repository.
                var probe = !valueId.IsCustomValue
                    ? method.Probes.SingleOrDefault(probe => probe.Id == valueId.ProbeId)
                    : null;
                // SingleOrDefault throws if more than one config matches the id; when none
                // matches, the defaults below apply: null averaging, zero tare and no tare at
                // start.
                var computedValueConfig = method.ComputedValues.SingleOrDefault(comp => comp.Id == valueId);
                var inputValueConfig = method.InputValues.SingleOrDefault(input => input.Id == valueId);

                CustomValueScriptEntity script = null;
                // The script is loaded only when the repository contains it; otherwise script
                // stays null and the unit falls through to the next source.
                if (valueId.IsCustomValue && _scriptRepository.Contains(valueId.ProbeId))
                {
                    script = _scriptRepository.TryLoad(valueId.ProbeId);
                }

                // Pokud je jednotka hodnoty custom skriptu definována v tomto skriptu,
                // použije se to jako první, jinak unit z input value configu a nakonec
                // se vezme unit jen podle valueType a délkové jednotky.
                var unit = script?.Unit ?? inputValueConfig?.Unit ?? valueId.ValueType.GetUnitName(probe?.LengthUnitName);

                // The description comes from the probe alias, then the input description, and
                // falls back to an empty string.
                var valueDescriptionDto = new ComputedValueDescriptionDto(valueId.ProbeId, unit,
                    associatedDevices, associatedChannels)
                {
                    ValueType = valueId.ValueType.ConvertTo<ComputedValueTypeDto>(),
                    CustomDescription = probe?.Alias ?? inputValueConfig?.Description ?? "",
                    Origin = GetValueOrigin(valueId),
                    IsAvailable = IsValueAvailable(valueId, associatedDevices, associatedChannels),
                    AveragingSec = computedValueConfig?.AveragingSec,
                    TareValue = computedValueConfig?.TareValue ?? 0.0,
                    TareAtStart = computedValueConfig?.TareAtStart ?? false
                };
                valuesDescriptions.Add(valueDescriptionDto);
            }

            return Task.FromResult(valuesDescriptions);
        }

        /// <summary>
        /// The flags are tested in a fixed order, so an id marked both as frame info and as custom
        /// value reports FrameInfo; Probe is the fallback when no flag is set.
        /// </summary>
        private static ComputedValueOriginDto GetValueOrigin(ProbeValueId id)
        {
            if (id.IsFrameInfo)
            {
                return ComputedValueOriginDto.FrameInfo;
            }

            if (id.IsCustomValue)
            {
                return ComputedValueOriginDto.CustomValueScript;
            }

            if (id.IsInput)
            {
                return ComputedValueOriginDto.Input;
            }

            return ComputedValueOriginDto.Probe;
        }

        private bool IsValueAvailable(ProbeValueId id, IReadOnlyList<string> associatedDevices,
            IReadOnlyList<string> associatedChannels)
        {
            // The lists are consumed pairwise by index below, so unequal lengths would misalign
            // devices with channels.
            if (associatedDevices.Count != associatedChannels.Count)
            {
                throw new ArgumentException("Logic error - the same count of associatedDevices and " +
                                            "associatedChannels expected.");
            }

            // A custom value whose script is gone is unavailable, whatever state its output
            // devices are in.
            if (id.IsCustomValue && !_scriptRepository.Contains(id.ProbeId))
            {
                // Je to custom value, ale nemáme k ní skript - asi byl smazaný
                return false;
            }

            // This check runs only for inputs naming both a device and a channel; either licence
            // feature is enough, and the input device must then be running and expose that
            // channel.
            if (id != null && id.IsInput && id.InputDeviceName != null && id.InputChannelName != null)
            {
                if (!_licenseManager.IsFeatureAvailable(Feature.ExternalInput) &&
                    !_licenseManager.IsFeatureAvailable(Feature.ExternalIOChannels))
                {
                    return false;
                }

                if (!IsDeviceAvailable(_inputDevices, id.InputDeviceName, id.InputChannelName))
                {
                    return false;
                }
            }

            // Every output pair must be available; with no outputs the loop is skipped and the
            // value counts as available. For example, with outputs (D1,ch1) and (D1,ch2), a
            // running D1 exposing only ch1 yields false.
            for (var i = 0; i < associatedDevices.Count; i++)
            {
                if (!IsDeviceAvailable(_outputDevices, associatedDevices[i], associatedChannels[i]))
                {
                    return false;
                }
            }

            return true;
        }

        private static bool IsDeviceAvailable<TDevice, TChannel>(IIoDevice<TDevice, TChannel>[] devices,
            string deviceName, string channelName)
            where TDevice : IDeviceConfiguration
            where TChannel : IDeviceChannel
        {
            // A duplicated device name makes SingleOrDefault throw; a missing or stopped device
            // counts as unavailable.
            var device = devices.SingleOrDefault(item => item.Name == deviceName);
            if (device == null || !device.IsRunning)
            {
                return false;
            }

            // Only the channel's presence by name is checked, not any state of the channel itself.
            var channel = device.Channels.SingleOrDefault(ch => ch.Name == channelName);
            return channel != null;
        }
    }
}
