/*
 * Offline form of CalibScaleOnlyDefinitionVm, passing null for the base's two trailing
 * dependencies. It buffers calibration images that arrive before an image canvas is set and
 * forwards them when SetCanvas supplies one. The buffer is disposed once it has been shown, or
 * when Cleanup runs.
 */
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using MideNia.Common.Devices;
using GalriNor.Types;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using System;
using MideNia.Common.Camera.ViewModels;

namespace MideNia.PostProcess.ViewModels.Steps
{
    public class OfflineCalibScaleOnlyDefinitionVm : CalibScaleOnlyDefinitionVm, IOfflineCalibDefinitionVm
    {
        private DisposableList<ImageB> _calibrationImages;

        public OfflineCalibScaleOnlyDefinitionVm(IMediator mediator) : base(mediator, null, null)
        {
        }

        public override void SetCanvas(IImageCanvasView imageCanvas)
        {
            base.SetCanvas(imageCanvas);

            if (_calibrationImages == null)
            {
                return;
            }

            // Throws if images are pending but the base left ImageCanvas unset.
            if (ImageCanvas == null) throw new InvalidOperationException("Logic error - image canvas must be initialized.");

            ImageCanvas.UpdateImages(_calibrationImages);

            _calibrationImages.Dispose();
            _calibrationImages = null;
        }

        public void SetCalibrationImages(DisposableList<ImageB> images)
        {
            if (images == null) throw new ArgumentNullException(nameof(images));

            if (ImageCanvas != null)
            {
                // A canvas is already available, so the images are forwarded directly and nothing
                // is kept here.
                ImageCanvas.UpdateImages(images);
                return;
            }

            // The retained list is held until SetCanvas; a list buffered by an earlier call is
            // disposed before being replaced.
            var retainedImages = images.ToRetainableList(false);
            retainedImages.Retain();
            _calibrationImages?.Dispose();

            _calibrationImages = retainedImages;
        }

        public override void Cleanup()
        {
            base.Cleanup();

            _calibrationImages?.Dispose();
            _calibrationImages = null;
        }
    }
}
