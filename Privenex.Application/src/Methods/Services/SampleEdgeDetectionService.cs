using System;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using GalriNor.Types.Geometry.Lines;
using GalriNor.Types.Utilities;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of <see cref="IDetectionService"/> using real-time capturing.
    /// </summary>
    public class SampleEdgeDetectionService : ISampleEdgeDetectionService, IDetectionService
    {
        // ------------------------------------------------------------------------
        // inits

        /// <summary>
        /// Initializes a new instance of the <see cref="SampleEdgeDetectionService"/> class.
        /// </summary>
        /// <param name="imageForDetectionProviderFactory">The image capturing provider factory.</param>
        /// <param name="imageRepository">The related repository.</param>
        public SampleEdgeDetectionService(
            IImageForDetectionProviderFactory imageForDetectionProviderFactory,
            IImageRepository<RealtimeMethod> imageRepository)
        {
            ImageForDetectionProviderFactory = imageForDetectionProviderFactory ?? throw new ArgumentNullException(nameof(imageForDetectionProviderFactory));
            ImageRepository = imageRepository ?? throw new ArgumentNullException(nameof(imageRepository));
        }

        // ------------------------------------------------------------------------
        // properties

        /// <summary>
        /// Gets the used <see cref="IImageForDetectionProvider"/> factory instance.
        /// </summary>
        protected IImageForDetectionProviderFactory ImageForDetectionProviderFactory { get; }

        /// <summary>
        /// Gets the related repository.
        /// </summary>
        protected IImageRepository<RealtimeMethod> ImageRepository { get; }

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
            // The dimension is checked before the provider is created, so a bad value never
            // triggers a capture.
            if (samplePhysicalDimension <= 0.0) throw new ArgumentOutOfRangeException(nameof(samplePhysicalDimension));
            // initialize provider
            using (var imageProvider = ImageForDetectionProviderFactory.Create())
            {
                // capture images
                imageProvider.CaptureImages();
                // Captured frames are stored before detection runs, so they are kept even if
                // detection throws.
                DetectionServiceHelper.SaveDetectionImages(ImageRepository, imageProvider.Images);

                // perform detection
                var domainOptions = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(options);
                // Live detection runs on the images just captured, not on stored reference data.
                var centerLineWorld = EdgeDetectionService.DetectEdgesCenter(
                    domainOptions,
                    imageProvider.Images,
                    axisLineWorld, samplePhysicalDimension, mapper);
                return centerLineWorld;

            }
        }
    }
}
