using System;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of <see cref="IDetectionService"/> using method images.
    /// </summary>
    public class OfflineSampleEdgeDetectionService : ISampleEdgeDetectionService, IDetectionService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineSampleEdgeDetectionService"/> class.
        /// </summary>
        /// <param name="app">The target application</param>
        /// <param name="stereoCameraAccessor">The target stereo magnification accessor.</param>
        public OfflineSampleEdgeDetectionService(IDomainApp app, IStereoCameraAccessor stereoCameraAccessor)
        {
            // props
            App = app;
            StereoCameraAccessor = stereoCameraAccessor;
        }

        // ------------------------------------------------------------------------
        // properties

        /// <summary>
        /// Gets the application instance.
        /// </summary>
        protected IDomainApp App { get; }

        /// <summary>
        /// Gets the stereo camera accessor.
        /// </summary>
        protected IStereoCameraAccessor StereoCameraAccessor { get; }

        // ------------------------------------------------------------------------
        // ISampleEdgeDetectionService implementation

        /// <summary>
        /// Detects the sample center using specified options and axis line.
        /// </summary>
        /// <param name="options">The detection options to use.</param>
        /// <param name="axisLineWorld">The target axis line in 3D world coordinates.</param>
        /// <param name="samplePhysicalDimension">The current sample diameter to use.</param>
        /// <param name="mapper">The current mapper to use.</param>
        /// <returns>The resulting center line or <c>null</c> if detection fails.</returns>
        public Line3D? DetectSampleCenter(EdgeDetectionOptionsDto options, Line3D axisLineWorld, double samplePhysicalDimension, IDisplayCoordinatesMapper mapper)
        {
            if (!(App.Method is OfflineMethod method)) throw new NotSupportedException("Post-process method must be open.");
            if (method.ImagesAccessor == null) throw new InvalidOperationException("ImageAccessor must be initialized.");
            // A zero or negative sample dimension is rejected before any images are acquired.
            if (samplePhysicalDimension <= 0.0) throw new ArgumentOutOfRangeException(nameof(samplePhysicalDimension));

            // acquire images
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(method, StereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return null;

                // perform detection
                var domainOptions = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(options);
                // The detection result is returned as produced, and a null result means detection
                // failed.
                var centerLineWorld = EdgeDetectionService.DetectEdgesCenter(
                    domainOptions,
                    images,
                    axisLineWorld, samplePhysicalDimension, mapper);
                return centerLineWorld;
            }
        }
    }
}
