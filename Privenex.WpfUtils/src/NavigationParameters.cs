/*
 * Builds and reads Prism navigation parameters for the method, camera-model and calibration views.
 * Creation methods store either plain values, for a method, or immutable parameter objects under
 * private keys equal to their constant names, and the getters read them back by casting. The two
 * camera-model objects share one key and all calibration objects share another, so the key alone
 * does not tell which type is stored, and the reader must ask for the right one. The typed getters
 * on NavigationParameters throw when the key is missing, whereas the NavigationContext helpers
 * return null or false for a missing context or key.
 */
using System;
using System.Collections.Generic;
using GalriNor.Types.Geometry;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Prism.Regions;

namespace Privenex.WpfUtils
{
    public static class NavigationPropertyNames
    {
        /// <summary>
        /// Keys are the constants' own names via nameof, so the stored strings are, for example,
        /// "MethodId" and "CameraModelParameters".
        /// </summary>
        private const string CameraModelParameters = nameof(CameraModelParameters);
        /// <summary>
        /// Shared by every calibration parameter type, including the wizard and
        /// offline-modification ones; the typed getter's cast decides which type is expected.
        /// </summary>
        private const string CalibrationParameters = nameof(CalibrationParameters);

        private const string MethodId = nameof(MethodId);
        private const string RecordId = nameof(RecordId);
        private const string IsReadOnly = nameof(IsReadOnly);
        private const string Is3D = nameof(Is3D);
        private const string ProbePositionReset = nameof(ProbePositionReset);
        private const string ApiNavigationRequest = nameof(ApiNavigationRequest);

        #region Creations

        /// <summary>
        /// Stores the method values as separate entries rather than as one object. recordId may be
        /// null but methodId may not. The API flag is added last, through WithApiNavigationRequest.
        /// </summary>
        public static NavigationParameters CreateMethodParameters(
            string methodId,
            string? recordId,
            bool isReadOnly,
            bool is3D,
            bool probePositionReset,
            bool apiNavigationRequest)
        {
            if (methodId == null) throw new ArgumentNullException(nameof(methodId));

            var pars = new NavigationParameters
            {
                { MethodId, methodId },
                { RecordId, recordId },
                { IsReadOnly, isReadOnly },
                { Is3D, is3D },
                { ProbePositionReset, probePositionReset }
            };

            return pars.WithApiNavigationRequest(apiNavigationRequest);
        }

        /// <summary>
        /// Adds the flag to the given instance and returns that same instance. It can therefore be
        /// chained after a creation method, and it mutates the caller's parameters.
        /// </summary>
        public static NavigationParameters WithApiNavigationRequest(
            this NavigationParameters navPars,
            bool isApiNavigationRequest)
        {
            navPars.Add(ApiNavigationRequest, isApiNavigationRequest);
            return navPars;
        }

        /// <summary>
        /// Stores the camera model id with an optional selected camera id under the shared
        /// camera-model key. GetCameraModelId reads the id back through the interface that both
        /// camera-model parameter types implement.
        /// </summary>
        public static NavigationParameters CreateCameraModelParameters(
            string cameraModelId,
            string? selectedCameraId)
        {
            var pars = new NavigationParameters
            {
                {
                    CameraModelParameters, new CameraModelNavigationParameter(cameraModelId, selectedCameraId)
                }
            };

            return pars;
        }
        
        /// <summary>
        /// Uses the same key as CreateCameraModelParameters, so readers must call
        /// GetCameraModelOfflineParameters for these; GetCameraModelParameters would fail its cast.
        /// </summary>
        public static NavigationParameters CreateCameraModelOfflineParameters(
            string cameraModelId,
            string imageFilePath)
        {
            var pars = new NavigationParameters
            {
                {
                    CameraModelParameters, new CameraModelOfflineNavigationParameter(cameraModelId, imageFilePath)
                }
            };

            return pars;
        }

        /// <summary>
        /// A null id throws here, whereas the wizard variant below accepts null.
        /// </summary>
        public static NavigationParameters CreateCalibrationParameters(
            string calibrationId,
            bool is3dMode)
        {
            if (calibrationId == null) throw new ArgumentNullException(nameof(calibrationId));

            var pars = new NavigationParameters
            {
                {
                    CalibrationParameters, new CalibrationNavigationParameter(calibrationId, is3dMode)
                }
            };

            return pars;
        }

        /// <summary>
        /// calibrationId may be null. Because the wizard parameter derives from
        /// CalibrationNavigationParameter, GetCalibrationParameters and GetCalibrationId also
        /// accept it and can then yield a null CalibrationId.
        /// </summary>
        public static NavigationParameters CreateCalibrationWizardParameters(
            string? calibrationId,
            string? unitName,
            bool is3D,
            bool isModificationOfExisting,
            bool isStandardCalibration)
        {
            var pars = new NavigationParameters
            {
                {
                    CalibrationParameters,
                    new CalibrationWizardNavigationParameter(calibrationId, unitName, is3D, isModificationOfExisting, isStandardCalibration)
                }
            };

            return pars;
        }

        /// <summary>
        /// The stored object does not derive from CalibrationNavigationParameter. GetCalibrationId
        /// therefore returns null for it, and GetCalibrationParameters throws InvalidCastException.
        /// </summary>
        public static NavigationParameters CreateModifyOfflineCalibrationWizardParameters(
            string methodName,
            string? recordName,
            int frameIndex,
            IReadOnlyList<Rectangle2I>? aoIs,
            CorrespondenceFinderOptionsDto correspondenceFinderOptions,
            IReadOnlyList<IStereoEstimates>? stereoEstimates,
            ImageCanvasRotationDto cameraRotation,
            decimal? distanceToMeasuringPlane)
        {
            var pars = new NavigationParameters
            {
                {
                    CalibrationParameters,
                    new ModifyOfflineCalibrationWizardNavigationParameter(
                        methodName,
                        recordName,
                        frameIndex,
                        aoIs,
                        correspondenceFinderOptions,
                        stereoEstimates,
                        cameraRotation,
                        distanceToMeasuringPlane)
                }
            };

            return pars;
        }

        #endregion

        #region Gettings

        /// <summary>
        /// A null parameter set yields null and false for every output, despite the non-nullable
        /// return type. Otherwise the entries are read without checking keys, and the flags are
        /// unboxed, so a null flag value makes the bool unboxing throw. recordId may be null.
        /// </summary>
        public static string GetMethodId(
            NavigationParameters? pars,
            out string? recordId,
            out bool isReadOnly,
            out bool is3D)
        {
            if (pars == null)
            {
                recordId = null;
                isReadOnly = false;
                is3D = false;
                return null!;
            }

            recordId = (string?)pars[RecordId];
            isReadOnly = (bool)pars[IsReadOnly]!;
            is3D = (bool)pars[Is3D]!;
            return (string)pars[MethodId]!;
        }

        /// <summary>
        /// True only when the key is present and its value is true. An absent key or a null context
        /// counts as false, so navigations built without the flag need not set it.
        /// </summary>
        public static bool IsAnyProbePositionReset(this NavigationContext? context)
        {
            if (context == null) return false;
            var pars = context.Parameters;
            return pars.ContainsKey(ProbePositionReset) && (bool)pars[ProbePositionReset]!;
        }
        
        /// <summary>
        /// Same rule as IsAnyProbePositionReset: an absent key means false.
        /// WithApiNavigationRequest is what sets the flag.
        /// </summary>
        public static bool IsApiNavigationRequest(this NavigationContext? context)
        {
            if (context == null) return false;
            var pars = context.Parameters;
            return pars.ContainsKey(ApiNavigationRequest) && (bool)pars[ApiNavigationRequest]!;
        }

        /// <summary>
        /// Throws ArgumentException when the key is missing, and InvalidCastException when the key
        /// holds the other camera-model type. The getters below repeat this pattern, each casting
        /// to its own type.
        /// </summary>
        public static CameraModelNavigationParameter GetCameraModelParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CameraModelParameters))
            {
                throw new ArgumentException("NavigationParameter 'CameraModelParameters' does not exists.");
            }

            return (CameraModelNavigationParameter)pars[CameraModelParameters]!;
        }
        
        public static CameraModelOfflineNavigationParameter GetCameraModelOfflineParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CameraModelParameters))
            {
                throw new ArgumentException("NavigationParameter 'CameraModelParameters' does not exists.");
            }

            return (CameraModelOfflineNavigationParameter)pars[CameraModelParameters]!;
        }

        public static CalibrationNavigationParameter GetCalibrationParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CalibrationParameters))
            {
                throw new ArgumentException("NavigationParameter 'CalibrationParameters' does not exists.");
            }

            return (CalibrationNavigationParameter)pars[CalibrationParameters]!;
        }

        public static CalibrationWizardNavigationParameter GetCalibrationWizardParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CalibrationParameters))
            {
                throw new ArgumentException("NavigationParameter 'CalibrationParameters' does not exists.");
            }

            return (CalibrationWizardNavigationParameter)pars[CalibrationParameters]!;
        }

        public static ModifyOfflineCalibrationWizardNavigationParameter GetModifyOfflineCalibrationWizardParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CalibrationParameters))
            {
                throw new ArgumentException("NavigationParameter 'CalibrationParameters' does not exists.");
            }

            return (ModifyOfflineCalibrationWizardNavigationParameter)pars[CalibrationParameters]!;
        }

        public static Calibration3dWizardNavigationParameter GetCalibration3dWizardParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CalibrationParameters))
            {
                throw new ArgumentException("NavigationParameter 'CalibrationParameters' does not exists.");
            }

            return (Calibration3dWizardNavigationParameter)pars[CalibrationParameters]!;
        }

        public static RecalibrationWizardNavigationParameter GetRecalibrationWizardParameters(this NavigationParameters pars)
        {
            if (!pars.ContainsKey(CalibrationParameters))
            {
                throw new ArgumentException("NavigationParameter 'CalibrationParameters' does not exists.");
            }

            return (RecalibrationWizardNavigationParameter)pars[CalibrationParameters]!;
        }

        #endregion

        #region Simplified gettings

        /// <summary>
        /// Checks for the method id key before delegating. A context without a method entry
        /// therefore gets the same null and false defaults as a null context, instead of reaching
        /// the unchecked reads.
        /// </summary>
        public static string GetMethodId(
            this NavigationContext? context,
            out string? recordId,
            out bool isReadOnly,
            out bool is3D)
        {
            if (context == null || !context.Parameters.ContainsKey(MethodId))
            {
                recordId = null;
                isReadOnly = false;
                is3D = false;
                return null!;
            }

            return GetMethodId(context.Parameters, out recordId, out isReadOnly, out is3D);
        }

        /// <summary>
        /// Casts to the shared interface, so it returns the id whichever of the two camera-model
        /// parameter types was stored.
        /// </summary>
        public static string? GetCameraModelId(this NavigationContext? context)
        {
            if (context == null || !context.Parameters.ContainsKey(CameraModelParameters))
            {
                return null;
            }

            return ((ICameraModelNavigationParameter)context.Parameters[CameraModelParameters]!).CameraModelId;
        }

        /// <summary>
        /// Uses a type test instead of a cast, so a stored value of another type, such as the
        /// offline-modification parameter, gives null rather than an exception. Wizard parameters
        /// pass the test and may give a null id.
        /// </summary>
        public static string? GetCalibrationId(this NavigationContext? context)
        {
            if (context != null 
                && context.Parameters.ContainsKey(CalibrationParameters) 
                && context.Parameters[CalibrationParameters] is CalibrationNavigationParameter pars)
            {
                return pars.CalibrationId;
            }

            return null;
        }

        /// <summary>
        /// Returns null only when the context or key is missing. A stored value of an unrelated
        /// type still throws from the delegated cast, unlike in GetCalibrationId.
        /// </summary>
        public static CalibrationNavigationParameter? GetCalibrationParameters(this NavigationContext? context)
        {
            if (context == null || !context.Parameters.ContainsKey(CalibrationParameters))
            {
                return null;
            }

            return GetCalibrationParameters(context.Parameters);
        }

        #endregion
    }

    /// <summary>
    /// Immutable holder for a camera model id and an optional selected camera id, stored under the
    /// camera-model key by CreateCameraModelParameters.
    /// </summary>
    public class CameraModelNavigationParameter : ICameraModelNavigationParameter
    {
        public CameraModelNavigationParameter(
            string cameraModelId,
            string? selectedCameraId)
        {
            CameraModelId = cameraModelId;
            SelectedCameraId = selectedCameraId;
        }

        public string CameraModelId { get; }

        public string? SelectedCameraId { get; }
    }

    /// <summary>
    /// Stored under the same key as CameraModelNavigationParameter, but carries an image file path
    /// instead of a selected camera id.
    /// </summary>
    public class CameraModelOfflineNavigationParameter : ICameraModelNavigationParameter
    {
        public CameraModelOfflineNavigationParameter(
            string cameraModelId,
            string imageFilePath)
        {
            CameraModelId = cameraModelId;
            ImageFilePath = imageFilePath;
        }

        public string CameraModelId { get; }

        public string ImageFilePath { get; }
    }

    /// <summary>
    /// Base of the calibration parameter objects that GetCalibrationId and GetCalibrationParameters
    /// accept; both values are fixed at construction.
    /// </summary>
    public class CalibrationNavigationParameter
    {
        public CalibrationNavigationParameter(
            string calibrationId,
            bool is3D)
        {
            CalibrationId = calibrationId;
            Is3D = is3D;
        }

        public string CalibrationId { get; }
        public bool Is3D { get; }
    }
    
    public class CalibrationWizardNavigationParameter : CalibrationNavigationParameter
    {
        /// <summary>
        /// The null-forgiving operator passes a possibly null id into the base's non-nullable
        /// CalibrationId, so readers of CalibrationId on a wizard instance must allow null.
        /// </summary>
        public CalibrationWizardNavigationParameter(
            string? calibrationId,
            string? unitName,
            bool is3D,
            bool isModificationOfExisting,
            bool isStandardCalibration)
            : base(calibrationId!, is3D)
        {
            UnitName = unitName;
            IsModificationOfExisting = isModificationOfExisting;
            IsStandardCalibration = isStandardCalibration;
        }

        public string? UnitName { get; }
        public bool IsModificationOfExisting { get; }
        public bool IsStandardCalibration { get; }
    }

    /// <summary>
    /// Immutable bundle for the offline-modification wizard. It is not a
    /// CalibrationNavigationParameter, so only GetModifyOfflineCalibrationWizardParameters reads
    /// it. The two lists are kept as the references passed in, and either may be null.
    /// </summary>
    public class ModifyOfflineCalibrationWizardNavigationParameter
    {
        public ModifyOfflineCalibrationWizardNavigationParameter(
            string methodName,
            string? recordName,
            int frameIndex,
            IReadOnlyList<Rectangle2I>? aoIs,
            CorrespondenceFinderOptionsDto correspondenceFinderOptions,
            IReadOnlyList<IStereoEstimates>? stereoEstimates,
            ImageCanvasRotationDto cameraRotation,
            decimal? distanceToMeasuringPlane)
        {
            MethodName = methodName;
            RecordName = recordName;
            FrameIndex = frameIndex;
            AoIs = aoIs;
            CorrespondenceFinderOptions = correspondenceFinderOptions;
            StereoEstimates = stereoEstimates;
            CameraRotation = cameraRotation;
            DistanceToMeasuringPlane = distanceToMeasuringPlane;
        }

        public string MethodName { get; }
        public string? RecordName { get; }
        public int FrameIndex { get; }
        public IReadOnlyList<Rectangle2I>? AoIs { get; }
        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions { get; }
        public IReadOnlyList<IStereoEstimates>? StereoEstimates { get; }
        public ImageCanvasRotationDto CameraRotation { get; }
        public decimal? DistanceToMeasuringPlane { get; }
    }
}
