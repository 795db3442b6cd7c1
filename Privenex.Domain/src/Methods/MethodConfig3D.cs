/*
 * Extends the method settings for stereo 3D measurement with a correspondence-finding mode,
 * correspondence finder options and stereo estimate data. The mode picks the coordinate-system
 * offset. CreateJoinedMapper passes that offset and the image setup's areas of interest to the
 * loaded calibration, which builds a joined mapper; ExtractCameraPairRoIs first splits those areas
 * per stereo pair. A calibration must be loaded before either call, or they throw.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Cameras;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Methods.Values;
using GalriNor.Calibration.CoordinateSystem;
using GalriNor.Calibration.Stereo3D;
using GalriNor.Tracking.Search.Stereo;
using GalriNor.Common.PointSearchers;
using GalriNor.Types.Geometry;
using System.Linq;

namespace Privenex.Domain.Methods
{
    public class MethodConfig3D : MethodConfig<ICalibration3D>
    {
        public MethodConfig3D(string methodName,
            string calibrationName, decimal distanceToMeasuringPlane, PlaneOffsetType planeOffsetType,
            CorrespondenceFindingMode correspondenceFindingMode,
            string methodNotes)
            : base(methodName, calibrationName, distanceToMeasuringPlane, planeOffsetType, methodNotes)
        {
            CorrespondenceFindingMode = correspondenceFindingMode;
        }

        /// <summary>
        /// Null until SetCorrespondenceFinderOptions is called, and that method rejects null.
        /// </summary>
        public CorrespondenceFinderOptions CorrespondenceFinderOptions { get; private set; }
        public StereoEstimateData StereoEstimateData { get; set; }

        public CorrespondenceFindingMode CorrespondenceFindingMode { get; set; }

        /// <summary>
        /// Only Planar mode shifts the coordinate system, by DistanceToMeasuringPlane converted to
        /// double. Regular, Cylindrical and Manual use no offset, and any other enum value throws.
        /// </summary>
        public CoordinateSystemOffset GetCsOffsetForMode()
        {
            switch (CorrespondenceFindingMode)
            {
                case CorrespondenceFindingMode.Regular:
                    return CoordinateSystemOffset.Zero;

                case CorrespondenceFindingMode.Planar:
                    // A large-scale specimen. The calibration is done in the middle of the specimen.
                    // The hull is heading towards us from the center,
                    // thus, the reference distance should be increased by the half-thickness.
                    // The 3D models are Z-inverted - thus distances to camera are negative.
                    return CoordinateSystemOffset.TowardsCamera((double)DistanceToMeasuringPlane);

                case CorrespondenceFindingMode.Cylindrical:
                    return CoordinateSystemOffset.Zero;

                case CorrespondenceFindingMode.Manual:
                    return CoordinateSystemOffset.Zero;

                default:            throw new ArgumentOutOfRangeException(nameof(CorrespondenceFindingMode), CorrespondenceFindingMode, null);
            }
        }


        public JoinedStereoMapper CreateJoinedMapper(ImageSetup imageSetup)
        {
            if (Calibration == null)
                throw new InvalidOperationException("Calibration object has not been loaded to the method.");

            // aois0 and aois1 line up by pair index: entry i of each list belongs to one of the
            // two cameras of stereo pair i.
            ExtractCameraPairRoIs(imageSetup, out var aois0, out var aois1);
            
            return Calibration.CreateJoinedMapper(GetCsOffsetForMode(), aois0, aois1);
        }

        public void ExtractCameraPairRoIs(ImageSetup imageSetup, out List<Rectangle2I> firstCameraRoIs, out List<Rectangle2I> secondCameraRoIs)
        {
            if (imageSetup == null)
                throw new ArgumentNullException(nameof(imageSetup));

            if (Calibration == null)
                throw new InvalidOperationException("Calibration object has not been loaded to the method.");

            // The cast requires the loaded calibration to report a CalibrationInfo3D; any other
            // info type throws InvalidCastException.
            var calibrationInfo = (CalibrationInfo3D)Calibration.GetCalibrationInfo();
            
            // The image setup must hold exactly one AOI per calibrated camera, because the pair
            // mapper returns camera indices into that AOI list.
            if (imageSetup.CameraCount != calibrationInfo.CameraIds.Count)
                throw new ArgumentException("Requested AOI count mismatch.");

            var stereoCameraMapper = calibrationInfo.StereoCameraIndexMapper;
            if (stereoCameraMapper == null)
                throw new InvalidOperationException("Stereo camera index mapper must be available in the calibration info.");

            firstCameraRoIs = new List<Rectangle2I>();
            secondCameraRoIs = new List<Rectangle2I>();

            // For each pair, the first camera's AOI goes to the first list and the second camera's
            // AOI to the other list. For example, two pairs mapped to cameras (0,1) and (2,3) give
            // [AoI0, AoI2] and [AoI1, AoI3].
            for (var i = 0; i < stereoCameraMapper.PairCount; i++)
            {
                var cameraIndex = stereoCameraMapper.GetCameraIndex(i, true);
                firstCameraRoIs.Add(imageSetup.AoIs[cameraIndex]);

                cameraIndex = stereoCameraMapper.GetCameraIndex(i, false);
                secondCameraRoIs.Add(imageSetup.AoIs[cameraIndex]);
            }
        }

        public void SetCorrespondenceFinderOptions(CorrespondenceFinderOptions options)
        {
            CorrespondenceFinderOptions = options ?? throw new ArgumentNullException(nameof(options));
        }
    }
}
