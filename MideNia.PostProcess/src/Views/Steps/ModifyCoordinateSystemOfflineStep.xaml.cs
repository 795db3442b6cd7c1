/*
 * Provides the image canvas view for the offline coordinate-system step: the view model drives
 * image loading, zoom, rotation and marker interaction through the IImageCanvasView members. The
 * constructor registers the control with the view model and, on the first load, ties Dispose to
 * the host window's Closed event so the canvas is released. The overlay toggles write both to the
 * canvas overlay and to the camera image panel's buttons so the two stay matched. A left mouse
 * release commits the selected coordinate system marker back to the view model.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas;
using MideNia.PostProcess.ViewModels.Steps;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;

namespace MideNia.PostProcess.Views.Steps;

public partial class ModifyCoordinateSystemOfflineStep : UserControl, IImageCanvasView, IDisposable
{
    private readonly IModifyCoordinateSystemOfflineViewModel _viewModel;
    /// <summary>
    /// Loaded can fire again when the control is re-attached; this flag limits the window Closed
    /// subscription to one.
    /// </summary>
    private bool _firstLoaded;
    private ImageCanvasRotationDto _canvasRotation;

    public bool IsModificationDisabled { get; set; }

    public bool  ShowBrightnessIndicator
    {
        // Each overlay property reads from the canvas overlay, and its setter also updates the
        // matching camera panel button so the toolbar reflects the state.
        get { return TheCanvas.ImageOverlay.ShowBrightnessIndicator; }
        set
        {
            TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
        }
    }
    public bool ShowFocusTool
    {
        get { return TheCanvas.ImageOverlay.ShowEdges; }
        set
        {
            TheCanvas.ImageOverlay.ShowEdges = value;
            CameraImagePanel.IsShowFocusToolButtonChecked = value;
        }
    }
    public bool ShowOverUnderExposure
    {
        get { return TheCanvas.ImageOverlay.ShowHighlights; }
        set
        {
            TheCanvas.ImageOverlay.ShowHighlights = value;
            CameraImagePanel.IsShowHighlightsButtonChecked = value;
        }
    }
    public bool ShowAlignmentControl
    {
        get { return TheCanvas.ImageOverlay.ShowAlignmentControl; }
        set
        {
            TheCanvas.ImageOverlay.ShowAlignmentControl = value;
            CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
        }
    }


    bool IImageCanvasView.CanEditMarkersByMouse
    {
        get { return TheCanvas.MarkerInteractivity == MarkerInteractivity.MoveEditAndRemove; }
        // Setting false clears all interactivity, not only editing. For example, clearing this
        // while in Select mode also switches to None.
        set { TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.MoveEditAndRemove : MarkerInteractivity.None; }
    }
    bool IImageCanvasView.CanSelectMarkersByMouse
    {
        get { return TheCanvas.MarkerInteractivity == MarkerInteractivity.Select; }
        set { TheCanvas.MarkerInteractivity = value ? MarkerInteractivity.Select : MarkerInteractivity.None; }
    }


    public ModifyCoordinateSystemOfflineStep(IModifyCoordinateSystemOfflineViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;

        // In the designer the view model is not stored or registered, so _viewModel stays null;
        // the event handlers check for that.
        if(System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            return;

        _viewModel = viewModel;
        // Passes this control to the view model as its IImageCanvasView, so the view model can
        // call back into the canvas.
        _viewModel.SetCanvas(this);

        Loaded += (_, _) =>
        {
            if(_firstLoaded)
                return;

            var win = Window.GetWindow(this);
            if(win is not null)
                win.Closed += (_, _) => Dispose();

            _firstLoaded = true;
        };
        CameraImagePanel.SetParentCanvas(this);
        TheCanvas.ImageOverlay.Orientation     = ImageOverlayOrientation.BottomRight;
        TheCanvas.ImageOverlay.UseImageScaling = true;
    }

    void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingPairedCameras)
    {
        TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
        // When switching between paired cameras, the current zoom is kept and restored; any other
        // image change resets the zoom.
        if(switchingPairedCameras)
            TheCanvas.MemorizeAndRestoreZoom();
        else
            TheCanvas.ResetZoom(true);
    }

    void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images)
    {
        TheCanvas.ImageOverlay.UpdateImages(images);
        // The canvas is redrawn at once after the overlay receives new images.
        TheCanvas.Refresh();
    }

    void IImageCanvasView.RefreshCanvas()
    {
        TheCanvas.Refresh();
    }

    public void CopyImageToClipboard()
    {
        TheCanvas.CopyDisplayedImageToClipboard();
    }

    public ImageCanvasRotationDto CanvasRotation
    {
        get { return _canvasRotation; }
        set
        {
            // The value is stored and passed to the camera panel before the switch, so an unknown
            // value is already recorded when the exception is thrown.
            _canvasRotation = value;
            CameraImagePanel.SetCanvasRotation(value);
            switch(value)
            {
                case ImageCanvasRotationDto.None: TheCanvas.RotateViewport(ViewportRotation.None); break;
                case ImageCanvasRotationDto.Right: TheCanvas.RotateViewport(ViewportRotation.Rotate90InClockwiseDirection); break;
                case ImageCanvasRotationDto.Left: TheCanvas.RotateViewport(ViewportRotation.Rotate90InCounterclockwiseDirection); break;
                default: throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }

    void IImageCanvasView.ResetZoom()
    {
        TheCanvas.ResetZoom(false);
    }

    void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
    {
        TheCanvas.DefaultLineWidthMultiplier = multiplier;
        CameraImagePanel.LineWidthMultiplier = multiplier;
    }

    private void TheCanvas_OnCanvasMouseDoubleClick(object? sender, CanvasMouseButtonEventArgs e)
    {
        // A double-click inside the canvas resets the zoom, and marking it handled stops it from
        // reaching parent elements.
        TheCanvas.ResetZoom(false);
        e.Handled = true;
    }

    private void TheCanvas_OnCanvasMouseUp(object? sender, CanvasMouseButtonEventArgs e)
    {
        if(_viewModel is null || e.ChangedButton != MouseButton.Left)
            return;

        // Single throws unless exactly one DetachableCoordinateSystemOverlay is attached; a null
        // marker means nothing is selected and nothing is committed.
        var cs = TheCanvas.AttachableOverlays.OfType<WpfCanvas.Overlays.DetachableCoordinateSystemOverlay>().Single().GetSelectedMarkerVm();
        if(cs is not null)
            _viewModel.CommitCoordinateSystem(cs);
    }

    private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
    {
        if(_viewModel is not null)
        {
            if(e.Key == Key.S)
            {
                // The S key toggles whether secondary cameras are shown; handling it keeps the key
                // from reaching other controls.
                _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
                e.Handled = true;
            }
        }
    }

    private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object? sender, EventArgs e)
    {
        TheCanvas.Refresh();
    }

    private void DataGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Handling the mouse press here stops it from bubbling past the data grid.
        e.Handled = true;
    }

    public void Dispose()
    {
        // Releases the canvas; on the first load this is wired to the host window's Closed event.
        TheCanvas.Release();
    }
}
