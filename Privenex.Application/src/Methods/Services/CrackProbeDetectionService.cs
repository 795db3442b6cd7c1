/*
 * Detects a crack probe position from live camera images while a realtime method is open. A new
 * image provider captures the latest frames, and the helper stores copies of them in the image
 * repository. The base class overload then runs the detection on that same image list, together
 * with the open method and the caller's guiding line, width and offset settings.
 */
using System;
using Privenex.Application.Common.Services;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using GalriNor.Types.Geometry.Lines;
using WpfCanvas.ProbeServices;

namespace Privenex.Application.Methods.Services
{
    public class CrackProbeDetectionService : CrackProbeDetectionServiceBase, ICrackProbeDetectionService
    {
        private readonly IDomainApp _app;

        private readonly IImageForDetectionProviderFactory _imageForDetectionProviderFactory;
        private readonly IImageRepository<RealtimeMethod> _imageRepository;

        public CrackProbeDetectionService(IDomainApp app,
            IImageForDetectionProviderFactory imageForDetectionProviderFactory,
            ICrackProbeLayoutService layoutService, IImageRepository<RealtimeMethod> imageRepository,
            IDisplayCoordinatesMapperFactory mapperFactory) :
            base(layoutService, mapperFactory)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _imageForDetectionProviderFactory = imageForDetectionProviderFactory ??
                                                throw new ArgumentNullException(
                                                    nameof(imageForDetectionProviderFactory));
            _imageRepository = imageRepository ?? throw new ArgumentNullException(nameof(imageRepository));
        }

        public DetectedCrackProbeDto DetectCrackProbePosition(EdgeDetectionOptionsDto options, Line3D guidingLine,
            double uniformWidth, int widthLineCount,
            double offset)
        {
            // A null method, or any method that is not a realtime method, fails this pattern and
            // throws before any camera image is captured.
            if (_app.Method is not RealtimeMethod method)
            {
                throw new NotSupportedException("Realtime method must be open.");
            }

            // The provider owns the captured images. The using declaration disposes it only when
            // this method returns, which is after the base detection has finished reading the
            // images.
            using var imageProvider = _imageForDetectionProviderFactory.Create();
            imageProvider.CaptureImages();

            DetectionServiceHelper.SaveDetectionImages(_imageRepository, imageProvider.Images);

            return DetectCrackProbePosition(options, method, imageProvider.Images, guidingLine, uniformWidth,
                widthLineCount,
                offset);
        }
    }
}
