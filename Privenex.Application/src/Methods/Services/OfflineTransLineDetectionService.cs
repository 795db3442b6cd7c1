using GalriNor.Calibration;
using GalriNor.Types.Calibration;
using GalriNor.Types.Calibration.Stereo3D;
using System;
using System.Collections.Generic;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Reference.Common;
using Privenex.Domain.Probes.Services;

namespace Privenex.Application.Methods.Services
{
    /// <summary>
    /// Provides the implementation of <see cref="IDetectionService"/> using method images.
    /// </summary>
    public class OfflineTransLineDetectionService : OfflineSampleEdgeDetectionService, ITransLineDetectionService, ISampleEdgeDetectionService, IDetectionService
    {
        // ------------------------------------------------------------------------
        // constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="OfflineTransLineDetectionService"/> class.
        /// </summary>
        /// <param name="app">The target application</param>
        /// <param name="stereoCameraAccessor">The target stereo magnification accessor.</param>
        public OfflineTransLineDetectionService(IDomainApp app, IStereoCameraAccessor stereoCameraAccessor) : base(app, stereoCameraAccessor)
        {
        }

        // ------------------------------------------------------------------------
        // ITransLineDetectionService implementation

        /// <summary>
        /// Forwards call to the underlying service instance.
        /// </summary>
        /// <param name="options">The detection options to use.</param>
        /// <param name="widthLines">The width line points to test.</param>
        /// <param name="alignEdges">A value indicating if lines should be aligned to the same plane.</param>
        public void DetectClosestEdgesPx(EdgeDetectionOptionsDto options, IList<(CameraPointPx? start, CameraPointPx? end)> widthLines, bool alignEdges)
        {
            if (!(App.Method is OfflineMethod method)) throw new NotSupportedException("Post-process method must be open.");
            if (method.ImagesAccessor == null) throw new InvalidOperationException("ImageAccessor must be initialized.");
            // The width lines are updated in place, so a null list is rejected up front.
            if (widthLines == null) throw new ArgumentNullException(nameof(widthLines));

            // acquire images
            using (var images = DetectionServiceHelper.GetOfflineReferenceImages(method, StereoCameraAccessor))
            {
                // quit if data no longer available
                if (images == null) return;

                // perform detection
                var domainOptions = OptionsAssembler.MapEdgeDetectionOptionsDtoToDomain(options);
                // Aligned detection is used only when there are at least two lines; a single line
                // always takes the plain path, even when alignEdges is set.
                if (alignEdges && widthLines.Count >= 2)
                    EdgeDetectionService.DetectClosestAlignedEdgesPx(domainOptions, images, widthLines);
                else
                    EdgeDetectionService.DetectClosestEdgesPx(domainOptions, images, widthLines);
            }
        }

        /// <summary>
        /// Forwards call to the underlying service instance.
        /// </summary>
        /// <param name="widthLine">The sample width line coordinates.</param>
        public (CameraPointPx? start, CameraPointPx? end) GetDetectionRangeLine((CameraPointPx? start, CameraPointPx? end) widthLine)
        {
            // No images are needed here; the range is computed from the line alone.
            return EdgeDetectionService.GetDetectionRangeLine(widthLine);
        }
    }
}
