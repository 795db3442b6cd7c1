/*
 * Creates OfflineMethod instances with no probes and a default RecordInfo, applying defaults from
 * the global tracking settings. When the repository loads nothing, a fresh settings object is used
 * instead. The second overload also attaches a calibration whose dimensionality must match the
 * config: a 3D config needs ICalibration3D and a 2D config needs ICalibration2D.
 */
using System;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Probes.Reference;
using Privenex.Domain.Repositories;
using CameraLibrary.Common.ImageSource.RandomAccess;
using Privenex.Domain.Settings;
using Privenex.Domain.Measurement;

namespace Privenex.Domain.Methods
{
    public class OfflineMethodFactory
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public OfflineMethodFactory(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public OfflineMethod CreateEmpty(string recordFolder, IMethodConfig methodConfig, ImageSetup imageSetup)
        {
            var settings = _settingsRepository.TryLoad() ?? new GlobalTrackingSettings();
            var probes = Array.Empty<Probe>();
            var recordInfo = new RecordInfo();
            var method = new OfflineMethod(recordFolder, methodConfig, imageSetup, probes, recordInfo);

            // Computation options are applied to every config. A 3D config also gets the default
            // correspondence-finder options.
            method.MethodConfig.SetComputationOptions(settings.DefaultMethodOptions);
            if (method.MethodConfig is MethodConfig3D method3d)
            {
                method3d.SetCorrespondenceFinderOptions(settings.DefaultCorrespondenceFinderOptions);
            }

            return method;
        }

        /// <summary>
        /// The defaults are applied before the calibration type is checked, so a mismatch throws
        /// ArgumentException after the config has already been changed.
        /// </summary>
        public OfflineMethod CreateEmpty(string recordFolder, IMethodConfig methodConfig, ImageSetup imageSetup, ICalibration calibration)
        {
            var method = CreateEmpty(recordFolder, methodConfig, imageSetup);

            if (method.MethodConfig is MethodConfig3D method3d)
            {
                if (!(calibration is ICalibration3D calibration3d))
                {
                    throw new ArgumentException("Calibration must be 3D for 3D method.");
                }
                method3d.Calibration = calibration3d;
            }
            else
            {
                // A config that is neither 3D nor 2D gets no calibration, and no error is raised.
                if (method.MethodConfig is MethodConfig2D method2d)
                {
                    if (!(calibration is ICalibration2D calibration2d))
                    {
                        throw new ArgumentException("Calibration must be 2D for 2D method.");
                    }
                    method2d.Calibration = calibration2d;
                }
            }

            return method;
        }

    }
}
