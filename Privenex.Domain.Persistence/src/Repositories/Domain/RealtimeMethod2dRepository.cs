/*
 * Stores 2D realtime methods as XML, using a serializer with a surrogate provider for 2D methods,
 * and loads their calibrations through an injected 2D calibration repository. LoadCalibration
 * requires the base result to be a Calibration2D. When the method's incremental coordinate system
 * is not the identity pose, it overwrites each camera's fallback coordinate-system point with the
 * centre of that camera's coordinate-system provider and adds the incremental system to the mono
 * calibrations.
 */
using System;
using GalriNor.Calibration.Mono2D;
using GalriNor.Calibration.Pose;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Persistence.Methods;
using Privenex.Domain.Persistence.Repositories;
using Privenex.Domain.Persistence.Repositories.Domain;
using Privenex.Domain.Repositories;
using WpfCanvas.ProbeServices;
using Privenex.Domain.Settings;

namespace Privenex.Domain.Persistence.Repositories.Domain
{
    internal class RealtimeMethod2dRepository : RealtimeMethodRepository<Calibration2D, ICalibration2D>, IRealtimeMethod2dRepository
    {
        public RealtimeMethod2dRepository(IAppFilePaths appFilePaths, IRepository<Calibration2D> calibrationRepository,
            ISettingsRepository<GlobalTrackingSettings> settingsRepository, IProbeLayoutService[] layoutServices)
            : base(appFilePaths.DataFolder, appFilePaths.MethodFolderName, appFilePaths.Method2dFileExtension,
                new XmlFileSerializer(new RealtimeMethod2dSurrogateProvider()), calibrationRepository, settingsRepository, layoutServices)
        {
        }

        protected override ICalibration LoadCalibration(RealtimeMethod method)
        {
            // The as-cast gives null for any calibration that is not a Calibration2D, and that
            // case ends the load with a NotSupportedException.
            var calibration = base.LoadCalibration(method) as Calibration2D;
            if (calibration == null)
            {
                throw new NotSupportedException("Unexpected MethodConfig type.");
            }

            // Update the calibrations with the incremental coordinate system.
            if (method.MethodConfig.IncrementalCoordinateSystem != ObjectPose.Identity)
            {
                var joinedMapper = method.CreateJoinedMapper2D();
                var fallBacks = calibration.FallbackCsWorldPoints;
                
                // Set the centres of the incremental coordinate systems to the centres of the
                // dot sets in world space.
                for (int i = 0; i < joinedMapper.CameraCount; i++)
                {
                    var monoMapper = joinedMapper.Mappers[i];
                    var csProvider = monoMapper.GetCsProvider();
                    // The fallback point of camera i becomes the centre point of camera i's
                    // coordinate-system provider, and the loaded calibration object is changed in
                    // place.
                    fallBacks[i] = csProvider.CenterPoint;
                }

                // This runs after the fallback points are set, using the same joined mapper and
                // the method's incremental pose.
                calibration.MonoCalibrations.AddIncrementalCoordinateSystem(joinedMapper, method.MethodConfig.IncrementalCoordinateSystem);
            }
            
            return calibration;
        }
    }
}
