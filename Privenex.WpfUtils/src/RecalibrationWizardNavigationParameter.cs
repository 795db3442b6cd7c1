/*
 * Packs everything a recalibration wizard receives on navigation into one object. The constructor
 * stores each argument exactly as passed, with no null or range checks. The get-only properties
 * expose those values and cannot be reassigned after construction.
 */
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Geometry;
using System.Collections.Generic;

namespace Privenex.WpfUtils
{
    public class RecalibrationWizardNavigationParameter
    {
        public RecalibrationWizardNavigationParameter(string calibrationId, string methodName, string recordName, int frameIndex, IReadOnlyList<Rectangle2I> aoIs, CorrespondenceFinderOptionsDto correspondenceFinderOptions, IReadOnlyList<IStereoEstimates> stereoEstimates, ImageCanvasRotationDto cameraRotation, bool isModificationOfCoordinateSystem)
        {
            CalibrationId = calibrationId;
            MethodName = methodName;
            RecordName = recordName;
            FrameIndex = frameIndex;
            // Both lists are kept by reference and not copied. If the caller later changes an
            // underlying mutable list, the change shows through AoIs and StereoEstimates.
            AoIs = aoIs;
            CorrespondenceFinderOptions = correspondenceFinderOptions;
            StereoEstimates = stereoEstimates;
            CameraRotation = cameraRotation;
            IsModificationOfCoordinateSystem = isModificationOfCoordinateSystem;
        }

        public string CalibrationId { get; }

        public string MethodName { get; }

        public string RecordName { get; }

        public int FrameIndex { get; }

        public IReadOnlyList<Rectangle2I> AoIs { get; }

        public CorrespondenceFinderOptionsDto CorrespondenceFinderOptions { get; }

        public IReadOnlyList<IStereoEstimates> StereoEstimates { get; }

        public ImageCanvasRotationDto CameraRotation { get; }

        public bool IsModificationOfCoordinateSystem { get; }
    }
}
