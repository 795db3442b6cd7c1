using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Computation;
using GalriNor.Types.Calibration;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Settings;
using GalriNor.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using System;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of <see cref="IShapeDetectionService"/> with offline data.
    /// </summary>
    public class OfflineShapeDetectionService : ShapeDetectionServiceBase
    {
        // ------------------------------------------------------------------------
        // fields

        /// <summary>
        /// The stereo accessor instance.
        /// </summary>
        private readonly IStereoCameraAccessor _stereoCameraAccessor;

        /// <summary>
        /// The offline method to use.
        /// </summary>
        private readonly OfflineMethod _method;

        // ------------------------------------------------------------------------
        // ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineShapeDetectionService"/> class.
        /// </summary>
        /// <param name="stereoCameraAccessor">The target accessor.</param>
        /// <param name="specimenAiDetector">The target AI detector.</param>
        /// <param name="valueConverterService">The target converter service.</param>
        /// <param name="method">The target method.</param>
        public OfflineShapeDetectionService(
            IStereoCameraAccessor stereoCameraAccessor,
            ISpecimenAiDetector specimenAiDetector,
            IMethodValueConverterService valueConverterService,
            OfflineMethod method): base(specimenAiDetector, valueConverterService)
        {
            // params
            _stereoCameraAccessor = stereoCameraAccessor;
            _method = method;
        }

        // ------------------------------------------------------------------------
        // ShapeDetectionServiceBase overrides

        /// <summary>
        /// Detects nearest point to anchor around specified anchor point.
        /// </summary>
        /// <param name="optionsDto">The options instance.</param>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="worldPoint">The original anchor in world coordinates.</param>
        public override Point3D? FindClosestWorldPoint(CircleDetectionOptionsDto optionsDto, IDisplayCoordinatesMapper mapper, Point3D worldPoint)
        {
            // A null image set means the reference data is no longer available, and the caller
            // receives null instead of an exception.
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(_method, _stereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return null;

                // resolve options
                var options = OptionsAssembler.CircleDetectionOptionsDtoToDomain(optionsDto);

                // detect
                return DetectPoint(
                    mapper, images,
                    worldPoint,
                    options);
            }
        }

        /// <summary>
        /// Finds nearest line based on original start and end anchor points.
        /// </summary>
        /// <param name="optionsDto">The options instance.</param>
        /// <param name="mapper">The target mapper instance.</param>
        /// <param name="worldLine">Original line in world coordinates.</param>
        public override Line3D? FindClosestWorldLinePoints(ProbeDetectionOptionsDto optionsDto, IDisplayCoordinatesMapper mapper, Line3D worldLine)
        {
            // Images are released when the using block ends, whichever detection branch runs.
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(_method, _stereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return null;

                // resolve options
                var options = OptionsAssembler.ProbeDetectionOptionsDtoToDomain(optionsDto);

                // detect
                switch (options)
                {
                    // ReSharper disable once PatternAlwaysOfType
                    case CirclePairDetectionOptions circlePairOptions:
                        // Circle-pair options locate the line from two detected circles near the
                        // original world line.
                        return DetectCirclePair(
                            mapper, images,
                            worldLine,
                            circlePairOptions);

                    // ReSharper disable once PatternAlwaysOfType
                    case SpecimenAiDetectionOptions _:
                        // The AI detector path uses only the original line, and any options apart
                        // from the type itself are ignored.
                        return DetectSpecimen(
                            mapper, images,
                            worldLine);

                    // Options types without a matching case are rejected rather than falling back
                    // to a default detector.
                    default:
                        throw new NotSupportedException("Unexpected options type.");
                }
            }
        }
    }
}
