using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Computation;
using Privenex.Domain.Methods;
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
    /// Provides the implementation of <see cref="ICrackProbeDetectionService"/> on offline data.
    /// </summary>
    public class OfflineCrackProbeDetectionService : CrackProbeDetectionServiceBase, ICrackProbeDetectionService, IDetectionService
    {
        /// <summary>
        /// The application instance.
        /// </summary>
        private readonly IDomainApp _app;

        /// <summary>
        /// The target stereo accessor instance.
        /// </summary>
        private readonly IStereoCameraAccessor _stereoCameraAccessor;

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineCrackProbeDetectionService"/> class.
        /// </summary>
        /// <param name="app">The target application.</param>
        /// <param name="stereoCameraAccessor">The target stereo accessor.</param>
        /// <param name="layoutService">The specimen layout service.</param>
        /// <param name="mapperFactory">The mapper factory.</param>
        public OfflineCrackProbeDetectionService(
            IDomainApp app,
            IStereoCameraAccessor stereoCameraAccessor,
            WpfCanvas.ProbeServices.ICrackProbeLayoutService layoutService,
            IDisplayCoordinatesMapperFactory mapperFactory) : base(layoutService, mapperFactory)
        {
            _app = app;
            _stereoCameraAccessor = stereoCameraAccessor;
        }

        /// <summary>
        /// Executes crack probe detection.
        /// </summary>
        /// <param name="options">The source options.</param>
        /// <param name="guidingLine">The guiding line to use.</param>
        /// <param name="uniformWidth">The uniform width to use.</param>
        /// <param name="widthLineCount">The number of width lines to detect.</param>
        /// <param name="offset">The offset to use.</param>
        /// <returns>Detection results.</returns>
        public DetectedCrackProbeDto DetectCrackProbePosition(
            EdgeDetectionOptionsDto options,
            Line3D guidingLine,
            double uniformWidth,
            int widthLineCount,
            double offset)
        {
            // Only an open offline method has stored reference images to detect on.
            if (!(_app.Method is OfflineMethod method)) throw new NotSupportedException("Post-process method must be open.");

            // The images are released when the using block ends, including when the inner
            // detection throws.
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(method, _stereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return null;

                // execute detection
                return DetectCrackProbePosition(options, method, images, guidingLine, uniformWidth, widthLineCount, offset);
            }
        }
    }
}
