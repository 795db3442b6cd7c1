/*
 * Perspective calibration definition for offline images that adds to its base only the buffering
 * of images arriving before a canvas is available. SetCalibrationImages shows images at once when
 * ImageCanvas exists and otherwise keeps a retained copy. SetCanvas pushes that copy to the new
 * canvas and disposes it, and Cleanup disposes any copy that was never shown.
 */
using System;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.PostProcess.ViewModels.Steps;

public class OfflineCalibPerspectiveDefinitionVmLegacy : CalibPerspectiveDefinitionVmLegacy, IOfflineCalibDefinitionVmLegacy
{
    #region Fields
    /// <summary>
    /// Null unless images arrived while no canvas was set.
    /// </summary>
    private DisposableList<ImageB> _calibrationImages;

    #endregion Fields

    #region Constructors

    /// <inheritdoc />
    public OfflineCalibPerspectiveDefinitionVmLegacy(IMediator mediator)
        : base(mediator, null, null) { }

    #endregion Constructors

    #region Methods

    /// <inheritdoc />
    public override void SetCanvas(IImageCanvasView imageCanvas)
    {
        base.SetCanvas(imageCanvas);
        if(_calibrationImages == null)
        {
            return;
        }

        if(ImageCanvas == null)
        {
            // Fails when images are pending but base.SetCanvas left no canvas to receive them.
            throw new InvalidOperationException("Logic error - image canvas must be initialized.");
        }

        ImageCanvas.UpdateImages(_calibrationImages);
        _calibrationImages.Dispose();
        _calibrationImages = null;
    }

    /// <inheritdoc />
    public void SetCalibrationImages(DisposableList<ImageB> images)
    {
        if(images == null)
        {
            throw new ArgumentNullException(nameof(images));
        }

        if(ImageCanvas != null)
        {
            ImageCanvas.UpdateImages(images);
            return;
        }

        // Retained so it stays usable after the caller disposes the list it passed in. A previous
        // pending copy is disposed as it is replaced.
        var calibrationImages = images.ToRetainableList(false);
        calibrationImages.Retain();
        _calibrationImages?.Dispose();
        _calibrationImages = calibrationImages;
    }

    /// <inheritdoc />
    public override void Cleanup()
    {
        base.Cleanup();

        _calibrationImages?.Dispose();
        _calibrationImages = null;
    }

    #endregion Methods
}
