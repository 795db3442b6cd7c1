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
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Queries
{
    /// <summary>
    /// Returns global camera settings, falling back to a default-constructed instance when none
    /// have been stored.
    /// </summary>
    public class GetGlobalCameraSettingsHandler : IQueueableRequestHandler<GetGlobalCameraSettings, GlobalCameraSettingsDto>
    {
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public GetGlobalCameraSettingsHandler(ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task<GlobalCameraSettingsDto> Handle(GetGlobalCameraSettings request, CancellationToken cancellationToken)
        {
            // Checking Exists first means a missing settings store yields defaults instead of a
            // load failure.
            var settings = _settingsRepository.Exists() ? _settingsRepository.Load() : new GlobalCameraSettings();

            var result = new GlobalCameraSettingsDto()
            {
                CameraTypes = CameraTypesToDto(settings.InitializedCameraTypes),
                LoadDefaultUserSet = settings.LoadDefaultUserSet,
                SynchronizationMode = settings.SynchronizationMode,
                SynchronizationPreset = settings.SynchronizationPreset,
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
        /// Translates the domain camera-type flags into the transfer enum one flag at a time, so
        /// the two enums may use different bit values.
        /// </summary>
        private static CameraTypesDto CameraTypesToDto(CameraTypes types)
        {
            CameraTypesDto retVal = CameraTypesDto.None;

            // Every defined enum value is tested, including composites. With types holding
            // PointGrey and Ids, only those two cases fire and the result is PointGrey | Ids.
            foreach (CameraTypes flag in Enum.GetValues(typeof(CameraTypes)))
            {
                if (types.HasFlag(flag))
                {
                    switch (flag)
                    {
                        // None has value zero, so HasFlag(None) is always true; skipping it keeps
                        // it from adding anything.
                        case CameraTypes.None:
                            break;
                        // All is true only when every flag is set; it is skipped because the
                        // individual flags are mapped on their own.
                        case CameraTypes.All:
                            break;
                        case CameraTypes.XimeaXiApi:
                            retVal |= CameraTypesDto.XimeaXiApi;
                            break;
                        case CameraTypes.XimeaMultiCam:
                            retVal |= CameraTypesDto.XimeaMultiCam;
                            break;
                        case CameraTypes.PointGrey:
                            retVal |= CameraTypesDto.PointGrey;
                            break;
                        case CameraTypes.BaslerGigE:
                            retVal |= CameraTypesDto.BaslerGigE;
                            break;
                        case CameraTypes.BaslerUsb:
                            retVal |= CameraTypesDto.BaslerUsb;
                            break;
                        case CameraTypes.Ids:
                            retVal |= CameraTypesDto.Ids;
                            break;
                        case CameraTypes.DemoCamera:
                            retVal |= CameraTypesDto.DemoCamera;
                            break;
                        case CameraTypes.AvtVimba:
                            retVal |= CameraTypesDto.AvtVimba;
                            break;
                        case CameraTypes.PointGreyFlySdk:
                            retVal |= CameraTypesDto.PointGreyFlySdk;
                            break;
                        case CameraTypes.FlirSpinnakerSdk:
                            retVal |= CameraTypesDto.FlirSpinnakerSdk;
                            break;
                        case CameraTypes.PleoraEbus:
                            retVal |= CameraTypesDto.PleoraEbus;
                            break;
                        case CameraTypes.ImagingSourceSdk:
                            retVal |= CameraTypesDto.ImagingSourceSdk;
                            break;
                        case CameraTypes.Uvc:
                            retVal |= CameraTypesDto.Uvc;
                            break;
                        case CameraTypes.AvtPvapi:
                            retVal |= CameraTypesDto.AvtPvapi;
                            break;
                        case CameraTypes.BaslerPylonXpSdk:
                            retVal |= CameraTypesDto.BaslerPylonXpSdk;
                            break;
                        // A flag added to CameraTypes without a matching case here throws whenever
                        // a stored setting contains it.
                        default:
                            throw new ArgumentOutOfRangeException(nameof(flag));
                    }
                }
            }

            return retVal;
        }
    }
}
