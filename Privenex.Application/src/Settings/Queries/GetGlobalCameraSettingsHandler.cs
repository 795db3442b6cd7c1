/*
 * Answers the global camera settings query by loading stored camera settings, or defaults when
 * none exist, and copying them into a GlobalCameraSettingsDto. It copies camera types, user-set
 * loading, synchronization mode and preset, and the output and input trigger pin options. Camera
 * type flags go through a local translation, and the two synchronization enums go through
 * ConvertTo.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common;
using MediatR;
using Utils.Common.Extensions;
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Queries
{
    public class GetGlobalCameraSettingsHandler : IQueueableRequestHandler<GetGlobalCameraSettings, GlobalCameraSettingsDto>
    {
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public GetGlobalCameraSettingsHandler(ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task<GlobalCameraSettingsDto> Handle(GetGlobalCameraSettings request, CancellationToken cancellationToken)
        {
            // Uses the same Exists-then-Load fallback as the other settings queries.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : new GlobalCameraSettings();

            var result = new GlobalCameraSettingsDto()
            {
                CameraTypes = CameraTypesToDto(settings.InitializedCameraTypes),
                LoadDefaultUserSet = settings.LoadDefaultUserSet,
                SynchronizationMode = settings.SynchronizationMode.ConvertTo<SynchronizationModeDto>(),
                SynchronizationPreset = settings.SynchronizationPreset.ConvertTo<SynchronizationPresetDto>(),
                OutputPinPortNumber = settings.OutputPinPortNumber,
                InvertOutputSignal = settings.InvertOutputSignal,
                InvertOutputHighSpeedTrigger = settings.InvertOutputHighSpeedTrigger,
                MasterCameraId = settings.MasterCameraId,
                InputPinPortNumber = settings.InputPinPortNumber,
                TriggerOnFallingEdge = settings.TriggerOnFallingEdge,
                InvertInputHighSpeedSignal = settings.InvertInputHighSpeedSignal,
                UseSwTriggerOnSecondaryCameras = settings.UseSwTriggerOnSecondaryCameras
            };

            return Task.FromResult(result);
        }

        /// <summary>
        /// Tests every defined CameraTypes value against types and ORs in the matching DTO flag.
        /// Flir and W3Flir both map to FlirCamera, so a value with both yields one flag, and None
        /// adds nothing. For example, Ids | W3Flir gives IdsUEyeCamera | FlirCamera. A set flag
        /// that has no case throws ArgumentOutOfRangeException, so a new CameraTypes member needs a
        /// case here.
        /// </summary>
        private static CameraTypesDto CameraTypesToDto(CameraTypes types)
        {
            // Starts with no DTO flags, so a types value with no recognised flag set returns the
            // empty set.
            CameraTypesDto retVal = default;

            foreach (CameraTypes flag in Enum.GetValues(typeof(CameraTypes)))
            {
                if (types.HasFlag(flag))
                {
                    switch (flag)
                    {
                        case CameraTypes.None:
                            break;
                        case CameraTypes.Ids:
                            retVal |= CameraTypesDto.IdsUEyeCamera;
                            break;
                        case CameraTypes.Flir:
                        case CameraTypes.W3Flir:
                            retVal |= CameraTypesDto.FlirCamera;
                            break;
                        case CameraTypes.XimeaDevice:
                            retVal |= CameraTypesDto.XimeaCamera;
                            break;
                        default:
                            throw new ArgumentOutOfRangeException(nameof(flag));
                    }
                }
            }

            return retVal;
        }
    }
}
