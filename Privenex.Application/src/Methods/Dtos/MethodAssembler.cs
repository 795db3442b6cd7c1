/*
 * Converts method settings between request DTOs and domain objects in both directions. Incoming
 * DTOs become method, camera, image, computed, input and output configs, and tensor and rotation
 * enums are mapped both ways. For the outgoing direction, each computed value config becomes one
 * ValueConfigDto entry. Input configs, probes, custom scripts and frame info then fill in units
 * and descriptions on those same entries, and output configs are attached to the entry with the
 * matching probe id and value type. A summary helper pairs calibration data with the image setup
 * to produce one camera info per camera.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Domain.Cameras;
using Privenex.Domain.Devices.Channels;
using Privenex.Domain.Inputs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Outputs;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using Privenex.Domain.Scripts;
using GalriNor.Common.Deformations;
using GalriNor.Types.Geometry;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Dtos
{
    /// <summary>
    /// Stateless extension and helper methods; each call builds new objects from its arguments.
    /// </summary>
    static class MethodAssembler
    {
        #region From domain to DTO
        public static ComputedValueDto ToComputedValueDto(this ComputedValue computedValue)
        {
            return new ComputedValueDto
            {
                IsAveraged = computedValue.IsAveraged,
                IsTared = computedValue.IsTared,
                IsTriggered = computedValue.IsTriggered,
                Value = computedValue.Value,
                ErrorMessage = computedValue.ErrorMessage
            };
        }
        /// <summary>
        /// Applies the same mapping but types the result as nullable, so callers can hold it where
        /// a nullable DTO is expected; the returned value itself is never null here.
        /// </summary>
        public static ComputedValueDto? ToNullableComputedValueDto(this ComputedValue computedValue)
        {
            return ToComputedValueDto(computedValue);
        }
        #endregion

        #region From DTO to domain
        #region Method common setup
        /// <summary>
        /// Any DTO that is not a Method2dConfigDto is cast to Method3dConfigDto, so another
        /// subclass throws InvalidCastException. A null DistanceToMeasuringPlane becomes the
        /// default value of its type.
        /// </summary>
        internal static IMethodConfig MethodConfigDtoToDomain(MethodConfigDtoBase dto)
        {
            // Converted before the branch because both the 2D and the 3D config take the offset
            // type.
            PlaneOffsetType offsetType = dto.PlaneOffsetType.ConvertTo<PlaneOffsetType>();

            if (dto is Method2dConfigDto)
            {
                return new MethodConfig2D(dto.MethodName, dto.CalibrationName, dto.DistanceToMeasuringPlane.GetValueOrDefault(),
                                          offsetType, dto.MethodNotes);
            }

            // Only the 3D config carries a correspondence search mode, so the cast is needed to
            // read it.
            CorrespondenceFindingMode searchMode =
                ((Method3dConfigDto)dto).CorrespondenceFindingMode.ConvertTo<CorrespondenceFindingMode>();
            return new MethodConfig3D(dto.MethodName, dto.CalibrationName, dto.DistanceToMeasuringPlane.GetValueOrDefault(),
                                      offsetType, searchMode, dto.MethodNotes);
        }
        internal static CameraSetup CameraSetupDtoToDomain(MethodCameraSetupDto dto)
        {
            // The rotation goes through CameraRotationToDomain, so an undefined rotation value
            // throws ArgumentOutOfRangeException before the setup is returned.
            CameraSetup setup = new CameraSetup(
                dto.Fps,
                dto.Gain,
                dto.ShutterMs,
                dto.IsSynchronizationActive,
                dto.IsAutoShutterEnabled,
                dto.IsAntiAliasingEnabled,
                dto.IsAlignmentGridVisible,
                dto.AlignmentGrids,
                dto.AoIs)
            {
                ImageRotation = CameraRotationToDomain(dto.CameraRotation),
                IsCoordinateSystemShown = dto.IsCoordinateSystemShown,
                AreSecondaryCamerasShown = dto.AreSecondaryCamerasShown,
                ArePointsMappedToFirstCamera = dto.ArePointsMappedToFirstCamera,
                LineWidthMultiplier = dto.LineWidthMultiplier
            };

            return setup;
        }
        internal static ImageSetup ImageSetupDtoToDomain(ImageSetupDto dto)
        {
            // Only the AoIs, rotation and line width are taken from the DTO.
            return new ImageSetup(dto.AoIs)
            {
                ImageRotation = CameraRotationToDomain(dto.CameraRotation),
                LineWidthMultiplier = dto.LineWidthMultiplier
            };
        }
        #endregion

        #region Input/Computed/Output values setup
        /// <summary>
        /// One-to-one mapping by member name; CameraRotationToDto is its exact inverse. A value
        /// outside the three cases throws.
        /// </summary>
        internal static CameraRotation CameraRotationToDomain(ImageCanvasRotationDto rotationDto)
        {
            switch (rotationDto)
            {
                case ImageCanvasRotationDto.None:
                    return CameraRotation.None;
                case ImageCanvasRotationDto.Right:
                    return CameraRotation.Right;
                case ImageCanvasRotationDto.Left:
                    return CameraRotation.Left;
                default:
                    throw new ArgumentOutOfRangeException("rotationDto", rotationDto, null);
            }
        }
        internal static ImageCanvasRotationDto CameraRotationToDto(CameraRotation rotation)
        {
            switch (rotation)
            {
                case CameraRotation.None:
                    return ImageCanvasRotationDto.None;
                case CameraRotation.Right:
                    return ImageCanvasRotationDto.Right;
                case CameraRotation.Left:
                    return ImageCanvasRotationDto.Left;
                default:
                    throw new ArgumentOutOfRangeException("rotation", rotation, null);
            }
        }
        /// <summary>
        /// Deferred: nothing is converted until the result is enumerated, and each enumeration
        /// builds new configs. Every DTO yields a config whatever its kind, so a conversion error
        /// surfaces during enumeration rather than at the call.
        /// </summary>
        internal static IEnumerable<ComputedValueConfig> ComputedConfigDtoToDomain(IEnumerable<ValueConfigDto> dtos)
        {
            return dtos.Select(dto => new ComputedValueConfig(new ProbeValueId(dto.ProbeId,
                                          dto.ComputedValueType.ConvertTo<ComputedValueType>()))
            {
                AveragingSec = dto.AveragingSec,
                TareValue = dto.TareValue,
                TareAtStart = dto.TareAtStart,
                ThresholdValue = dto.ThresholdValue,
                ThresholdCondition = dto.ThresholdCondition.ConvertTo<ThresholdConditionType>()
            });
        }
        internal static IEnumerable<InputValueConfig> InputConfigDtoToDomain(IEnumerable<ValueConfigDto> dtos)
        {
            // Only DTOs flagged as input values are kept. Their description and unit are copied
            // from CustomDescription and UnitName, which is the reverse of
            // UpdatePropertiesFromInputs.
            return dtos.Where(dto => dto.IsInputValue).Select(dto => new InputValueConfig(new ProbeValueId(dto.ProbeId,
                                          dto.ComputedValueType.ConvertTo<ComputedValueType>()))
            {
                Description = dto.CustomDescription,
                Unit = dto.UnitName
            });

        }
        internal static IEnumerable<OutputValueConfig> OutputConfigDtoToDomain(IEnumerable<ValueConfigDto> dtos)
        {
            // Iterator that flattens the outputs: a DTO with two outputs yields two configs
            // sharing one source id, and a DTO with no outputs yields none.
            foreach (ValueConfigDto dto in dtos)
            {
                foreach (OutputConfigDto output in dto.Outputs)
                {
                    ProbeValueId sourceId = new ProbeValueId(dto.ProbeId, dto.ComputedValueType.ConvertTo<ComputedValueType>());
                    DeviceChannelId targetId = new DeviceChannelId(output.DeviceName, output.DeviceChannel);
                    yield return new OutputValueConfig(sourceId, targetId)
                    {
                        MinValue = output.MinValue,
                        MaxValue = output.MaxValue,
                        IncrementSize = output.IncrementSize
                    };
                }
            }
        }
        /// <summary>
        /// Builds the base entries first and then attaches each output to its entry. An output
        /// whose probe id and value type match no entry throws InvalidOperationException. If two
        /// entries match, SingleOrDefault throws as well. For example, an output for probe P and
        /// type T lands only on the entry for P with type T, not on another type of P.
        /// </summary>
        internal static IList<ValueConfigDto> ValueConfigDomainToDto(IEnumerable<InputValueConfig> inputValueConfigs,
            IEnumerable<OutputValueConfig> outputValueConfigs, IEnumerable<ComputedValueConfig> computedValueConfigs,
            IReadOnlyCollection<Probe> probes, ICustomValueScriptRepository scriptRepository)
        {
            IList<ValueConfigDto> dtos = ValueConfigDomainToDto(inputValueConfigs, computedValueConfigs, probes, scriptRepository);

            foreach (OutputValueConfig outputValueConfig in outputValueConfigs)
            {
                ComputedValueTypeDto valueTypeDto = outputValueConfig.ProbeValueId.ValueType.ConvertTo<ComputedValueTypeDto>();
                ValueConfigDto dto = dtos.SingleOrDefault(o => o.ProbeId == outputValueConfig.ProbeValueId.ProbeId &&
                                                               o.ComputedValueType == valueTypeDto);
                if (dto == null)
                {
                    throw new InvalidOperationException("Logic error - corresponding computed value config not found.");
                }

                OutputConfigDto output = new OutputConfigDto(outputValueConfig.Id.DeviceName, outputValueConfig.Id.ChannelName)
                {
                    MinValue = outputValueConfig.MinValue,
                    MaxValue = outputValueConfig.MaxValue,
                    IncrementSize = outputValueConfig.IncrementSize
                };
                dto.Outputs.Add(output);
            }

            return dtos;
        }
        /// <summary>
        /// The steps run in a fixed order and each one writes UnitName for the entries it selects.
        /// An entry picked by more than one step therefore keeps the unit from the last step that
        /// sets it.
        /// </summary>
        internal static IList<ValueConfigDto> ValueConfigDomainToDto(IEnumerable<InputValueConfig> inputValueConfigs,
            IEnumerable<ComputedValueConfig> computedValueConfigs, IReadOnlyCollection<Probe> probes, ICustomValueScriptRepository scriptRepository)
        {
            // Materialised with ToList so that the update steps below change these same objects; a
            // deferred Select would create fresh DTOs on each pass and lose the updates.
            List<ValueConfigDto> valueConfigDtos = computedValueConfigs.Select(o => new ValueConfigDto
            {
                //Value config
                ProbeId = o.Id.ProbeId,
                ComputedValueType = o.Id.ValueType.ConvertTo<ComputedValueTypeDto>(),
                AveragingSec = o.AveragingSec,
                TareValue = o.TareValue,
                TareAtStart = o.TareAtStart,
                ThresholdValue = o.ThresholdValue,
                ThresholdCondition = o.ThresholdCondition.ConvertTo<ThresholdConditionTypeDto>(),
            }).ToList();
            // Inputs run first and set unit, description and input device and channel; the probe
            // step may then overwrite unit and description for probe values.
            UpdatePropertiesFromInputs(valueConfigDtos, inputValueConfigs);
            UpdatePropertiesFromProbes(valueConfigDtos, probes);
            // Script units only replace UnitName when a script is found.
            UpdatePropertiesFromScripts(valueConfigDtos, scriptRepository);
            UpdateUnitNameForFrameInfo(valueConfigDtos);

            return valueConfigDtos;
        }
        /// <summary>
        /// Each input config must correspond to exactly one computed config with the same probe id
        /// and value type, otherwise an InvalidOperationException is thrown.
        /// </summary>
        private static void UpdatePropertiesFromInputs(IList<ValueConfigDto> valueConfigDtos,
                                                       IEnumerable<InputValueConfig> inputValueConfigs)
        {
            foreach (InputValueConfig inputValueConfig in inputValueConfigs)
            {
                ComputedValueTypeDto valueTypeDto = inputValueConfig.Id.ValueType.ConvertTo<ComputedValueTypeDto>();
                ValueConfigDto dto = valueConfigDtos.SingleOrDefault(o => o.ProbeId == inputValueConfig.Id.ProbeId &&
                                                                          o.ComputedValueType == valueTypeDto);
                if (dto == null)
                {
                    throw new InvalidOperationException("Logic error - corresponding computed value config not found.");
                }

                dto.UnitName = inputValueConfig.Unit;
                dto.CustomDescription = inputValueConfig.Description;
                dto.InputDeviceName = inputValueConfig.Id.InputDeviceName;
                dto.InputChannelName = inputValueConfig.Id.InputChannelName;
            }
        }
        private static void UpdatePropertiesFromProbes(IList<ValueConfigDto> valueConfigDtos,
                                                       IReadOnlyCollection<Probe> probes)
        {
            // Every probe value entry needs exactly one probe with its id; none raises the
            // explicit error, and several make SingleOrDefault throw.
            foreach (ValueConfigDto dto in valueConfigDtos.Where(item => item.IsProbeValue))
            {
                Probe probe = probes.SingleOrDefault(probe => probe.Id == dto.ProbeId);
                if (probe == null)
                {
                    throw new InvalidOperationException("Logic error - corresponding probe not found.");
                }

                // The unit is derived from the value type together with the probe's length unit
                // name, and the description becomes the probe alias.
                dto.UnitName = ComputedValueTypeExtensions.GetUnitName(dto.ComputedValueType.ConvertTo<ComputedValueType>(), probe.LengthUnitName);
                dto.CustomDescription = probe.Alias;
            }
        }
        private static void UpdatePropertiesFromScripts(IList<ValueConfigDto> valueConfigDtos,
                                                        ICustomValueScriptRepository scriptRepository)
        {
            foreach (ValueConfigDto dto in valueConfigDtos.Where(item => item.IsCustomValue))
            {
                // Contains is checked before loading, so a missing script, or a load that returns
                // null, leaves the entry's UnitName unchanged rather than failing.
                CustomValueScriptEntity customValue = scriptRepository.Contains(dto.ProbeId)
                                                          ? scriptRepository.TryLoad(dto.ProbeId)
                                                          : null;
                if (customValue != null)
                {
                    dto.UnitName = customValue.Unit;
                }
            }
        }
        /// <summary>
        /// Frame info values have no probe, so their unit is derived from the value type alone,
        /// with a null length unit.
        /// </summary>
        private static void UpdateUnitNameForFrameInfo(IList<ValueConfigDto> valueConfigDtos)
        {
            foreach (ValueConfigDto dto in valueConfigDtos.Where(item => item.IsFrameInfo))
            {
                dto.UnitName = ComputedValueTypeExtensions.GetUnitName(dto.ComputedValueType.ConvertTo<ComputedValueType>(), null);
            }
        }
        #endregion

        #region Tensors/Invariants
        /// <summary>
        /// The DTO and domain member names differ, for example LogarithmicStrain pairs with
        /// RightCauchyGreenTensor. The pairing is one-to-one, and TensorTypeToDto reverses it
        /// exactly for the four cases.
        /// </summary>
        internal static TensorType TensorTypeDtoToDomain(TensorTypeDto dto)
        {
            switch (dto)
            {
                case TensorTypeDto.LagrangianFiniteStrain:
                    return TensorType.LagrangianStrain2D;
                case TensorTypeDto.LogarithmicStrain:
                    return TensorType.RightCauchyGreenTensor;
                case TensorTypeDto.EulerianFiniteStrain:
                    return TensorType.EulerianStrain2D;
                case TensorTypeDto.BiotStrain:
                    return TensorType.OrthogonalBiotStrain;
                default:
                    throw new ArgumentOutOfRangeException("dto", dto, null);
            }
        }
        internal static TensorTypeDto TensorTypeToDto(TensorType domain)
        {
            switch (domain)
            {
                case TensorType.LagrangianStrain2D:
                    return TensorTypeDto.LagrangianFiniteStrain;
                case TensorType.RightCauchyGreenTensor:
                    return TensorTypeDto.LogarithmicStrain;
                case TensorType.EulerianStrain2D:
                    return TensorTypeDto.EulerianFiniteStrain;
                case TensorType.OrthogonalBiotStrain:
                    return TensorTypeDto.BiotStrain;
                default:
                    // Separates two failures: a defined tensor type outside the four mapped ones
                    // throws NotSupportedException, while a numeric value that is not a member of
                    // TensorType at all throws ArgumentOutOfRangeException.
                    if (Enum.IsDefined(typeof(TensorType), domain))
                    {
                        throw new NotSupportedException("Tensor " + domain + " is not supported in the UI.");
                    }
                    throw new ArgumentOutOfRangeException("domain", domain, null);
            }
        }
        #endregion

        #region Summary
        /// <summary>
        /// Produces one entry per camera in the image setup, taking model name, id, maximum
        /// resolution and AoI at the same index. With CameraCount 2, entry 1 uses
        /// CameraModelNames[1], CameraIds[1], MaxCameraResolutionsPx[1] and aois[1]. Each of these
        /// sequences must therefore hold at least CameraCount items, or the indexing throws.
        /// </summary>
        internal static IList<CameraInfoDto> MethodConfigToCameraInfoDtos(IMethodConfig methodConfig, ImageSetup imageSetup)
        {
            Domain.Calibrations.CalibrationInfoBase calibInfo = methodConfig.GetCalibrationInfo();
            // A method config without loaded calibration info is rejected explicitly with
            // NullReferenceException before any indexing.
            if (calibInfo == null)
            {
                throw new NullReferenceException("Calibration must be loaded");
            }
            IReadOnlyList<Rectangle2I> aois = imageSetup.AoIs;
            CameraInfoDto[] cameraInfos = new CameraInfoDto[imageSetup.CameraCount];
            for (int i = 0; i < cameraInfos.Length; i++)
            {
                // The first constructor argument is passed as null for every camera.
                cameraInfos[i] = new CameraInfoDto(null, calibInfo.CameraModelNames[i], calibInfo.CameraIds[i],
                                                   calibInfo.MaxCameraResolutionsPx[i], aois[i]);
            }
            return cameraInfos;
        }
        #endregion
        #endregion
    }
}
