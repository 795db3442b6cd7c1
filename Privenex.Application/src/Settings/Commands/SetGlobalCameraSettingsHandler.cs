/*
 * Replaces the stored global camera settings with a new GlobalCameraSettings built from the
 * request. The synchronization enums are converted with ConvertTo, the camera type flags with
 * CameraTypesToDomain, and the result is saved. No existing settings are loaded, so every value
 * comes from the request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Dtos;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using CameraLibrary.Common;
using MediatR;
using Utils.Common.Extensions;
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Commands
{
    public class SetGlobalCameraSettingsHandler : IQueueableRequestHandler<SetGlobalCameraSettings>
    {

        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public SetGlobalCameraSettingsHandler(ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(SetGlobalCameraSettings request, CancellationToken cancellationToken)
        {
            if (request == null)
            {
                throw new ArgumentNullException(nameof(request));
            }

            // The arguments are positional, and the several bools in a row would accept a
            // reordering silently.
            var settings = new GlobalCameraSettings(
                CameraTypesToDomain(request.Settings.CameraTypes),
                request.Settings.LoadDefaultUserSet,
                request.Settings.SynchronizationMode.ConvertTo<SynchronizationMode>(),
                request.Settings.SynchronizationPreset.ConvertTo<SynchronizationPreset>(),
                request.Settings.OutputPinPortNumber,
                request.Settings.InvertOutputSignal,
                request.Settings.InvertOutputHighSpeedTrigger,
                request.Settings.MasterCameraId,
                request.Settings.InputPinPortNumber,
                request.Settings.TriggerOnFallingEdge,
                request.Settings.InvertInputHighSpeedSignal, 
                request.Settings.UseSwTriggerOnSecondaryCameras);

            _settingsRepository.Save(settings);

            return Task.CompletedTask;
        }

        /// <summary>
        ///  Конвертация CameraTypes
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        internal static CameraTypes CameraTypesToDomain(CameraTypesDto dto)
        {
            // Starts empty and gains domain flags one DTO flag at a time.
            var result = default(CameraTypes);

            // Each defined DTO value is tested against the input, so a combined input maps flag by
            // flag. For example, IdsUEyeCamera | XimeaCamera yields Ids | XimeaDevice.
            var dtoValues = (CameraTypesDto[])Enum.GetValues(typeof(CameraTypesDto));

            foreach (var value in dtoValues)
            {
                if (dto.HasFlag(value))
                {
                    // FLIR maps to two domain flags at once. Any other defined DTO value that
                    // tests as set throws ArgumentOutOfRangeException, so a new CameraTypesDto
                    // member needs its own arm here.
                    result |= value switch
                    {
                        CameraTypesDto.IdsUEyeCamera => CameraTypes.Ids,
                        CameraTypesDto.FlirCamera => CameraTypes.Flir | CameraTypes.W3Flir,
                        CameraTypesDto.XimeaCamera => CameraTypes.XimeaDevice,
                        _ => throw new ArgumentOutOfRangeException("flag")
                    };

                }
            }

            return result;
        }

    }
}
