/*
 * Shows camera images for a calibration step on a canvas with a side camera panel, and exposes
 * them to the view model through IImageCanvasView. A view model assigned as DataContext receives
 * this view through SetCanvas and then drives images, zoom, markers and line widths. Alignment
 * rectangles move both ways: edits on the canvas are written to the view model's AlignmentGrids,
 * and changes raised by the view model are pushed back into the overlay, with a flag blocking the
 * echo. The display toggles write to both the image overlay and the panel's buttons so the two
 * stay in step. The canvas is released once the owning window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Calibration.ViewModels.Steps;
using MideNia.Common.Canvas;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Overlays;

namespace MideNia.Calibration.Views.Steps
{
	/// <summary>
	/// Interaction logic for StereoPoseCalibrationGridSingleStrategy.xaml
	/// </summary>
	public partial class StereoPoseCalibrationGridSingleStrategy : IImageCanvasView, IDisposable
	{
		/// <summary>
		/// Kept so its PropertyChanged handler can be detached when the DataContext is replaced.
		/// </summary>
		private IStereoPoseCalibrationGridSingleStrategyVm _viewModel;

		//
		// ctor
		//

		public StereoPoseCalibrationGridSingleStrategy()
		{
			InitializeComponent();

			// In the designer this returns before any handler is hooked and before the panel and
			// overlay setup below.
			if (DesignerProperties.GetIsInDesignMode(this)) return;

			DataContextChanged += (s, e) =>
			{
				// Detaching first stops a replaced view model from still pushing alignment grids
				// into this view.
				if (_viewModel != null)
					_viewModel.PropertyChanged -= ViewModel_OnPropertyChanged;

				// A DataContext of another type makes this cast throw, while a null DataContext
				// leaves the field null.
				_viewModel = (IStereoPoseCalibrationGridSingleStrategyVm)DataContext;
				_viewModel?.SetCanvas(this);

				if (_viewModel != null)
					_viewModel.PropertyChanged += ViewModel_OnPropertyChanged;

				Color[] colors =
				{
					Color.FromRgb(43, 43, 213),
					Color.FromRgb(43, 213, 213),
					Color.FromRgb(43, 213, 43),
					Color.FromRgb(213, 213, 43),
					Color.FromRgb(213, 43, 43),
					Color.FromRgb(213, 43, 213)
				};
				// The six colors are applied again on every DataContext change. First throws if no
				// CalibrationGridOverlay is attached.
				TheCanvas.AttachableOverlays.OfType<CalibrationGridOverlay>().First().SetColorScale(colors);
			};

			Loaded += (s, e) =>
			{
				// Loaded can fire again when the control re-enters the visual tree. The flag
				// attaches the Closed handler only once.
				if (_firstLoaded) return;

				var window = Window.GetWindow(this);
				// When the control is not hosted in a window, Dispose is never wired up here.
				if (window != null)
					window.Closed += (se, ea) => { Dispose(); };

				_firstLoaded = true;
			};

			CameraImagePanel.SetParentCanvas(this);

			TheCanvas.ImageOverlay.Orientation = WpfCanvas.Common.Overlays.ImageOverlayOrientation
			                                              .TopRightToBottomLeft;
			TheCanvas.ImageOverlay.UseImageScaling = true;
		}

		public bool IsModificationDisabled { get; set; }

		/// <summary>
		/// Each toggle's getter reads the overlay only, while the setter also sets the matching
		/// panel button so its checked state matches.
		/// </summary>
		public bool ShowBrightnessIndicator
		{
			get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
			set
			{
				TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
				CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
			}
		}

		public bool ShowFocusTool
		{
			get => TheCanvas.ImageOverlay.ShowEdges;
			set
			{
				TheCanvas.ImageOverlay.ShowEdges = value;
				CameraImagePanel.IsShowFocusToolButtonChecked = value;
			}
		}

		public bool ShowOverUnderExposure
		{
			get => TheCanvas.ImageOverlay.ShowHighlights;
			set
			{
				TheCanvas.ImageOverlay.ShowHighlights = value;
				CameraImagePanel.IsShowHighlightsButtonChecked = value;
			}
		}

		public bool ShowAlignmentControl
		{
			get => TheCanvas.ImageOverlay.ShowAlignmentControl;
			set
			{
				TheCanvas.ImageOverlay.ShowAlignmentControl = value;
				CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
			}
		}

		/// <summary>
		/// This and CanSelectMarkersByMouse share one MarkerInteractivity value. Setting either to
		/// true replaces the other mode, and setting either to false sets None, which also clears
		/// the other.
		/// </summary>
		bool IImageCanvasView.CanEditMarkersByMouse
		{
			get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit;
			set => TheCanvas.MarkerInteractivity = value
				? WpfCanvas.Services.Manipulators.MarkerInteractivity.Edit
				: WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
		}

		bool IImageCanvasView.CanSelectMarkersByMouse
		{
			get => TheCanvas.MarkerInteractivity == WpfCanvas.Services.Manipulators.MarkerInteractivity.Select;
			set => TheCanvas.MarkerInteractivity = value
				? WpfCanvas.Services.Manipulators.MarkerInteractivity.Select
				: WpfCanvas.Services.Manipulators.MarkerInteractivity.None;
		}

		void IImageCanvasView.InitializeImages(IReadOnlyList<GalriNor.Types.Geometry.Size2I> cameraImageSizes,
		                                       bool switchingPairedCameras)
		{
			TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);

			// When switching paired cameras the zoom is memorized and restored across
			// re-initialization. Otherwise it is reset with true.
			if (switchingPairedCameras)
				TheCanvas.MemorizeAndRestoreZoom();
			else
				TheCanvas.ResetZoom(true);
		}

		void IImageCanvasView.UpdateImages(IReadOnlyList<GalriNor.Types.Grid.ImageB> images)
		{
			TheCanvas.ImageOverlay.UpdateImages(images);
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

		#region Canvas rotation

		private ImageCanvasRotationDto _canvasRotation;

		/// <summary>
		/// The setter stores the value and forwards it to the panel before mapping it to a viewport
		/// rotation. Any other enum value throws only after both have already been updated.
		/// </summary>
		public ImageCanvasRotationDto CanvasRotation
		{
			get => _canvasRotation;
			set
			{
				_canvasRotation = value;
				CameraImagePanel.SetCanvasRotation(value);

				switch (value)
				{
					case ImageCanvasRotationDto.None:
						TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.None);
						break;
					case ImageCanvasRotationDto.Left:
						TheCanvas.RotateViewport(
							WpfCanvas.Services.Rendering.ViewportRotation.FullRotationClockwise);
						break;
					case ImageCanvasRotationDto.Right:
						TheCanvas.RotateViewport(WpfCanvas.Services.Rendering.ViewportRotation.QuarterRotation);
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(value), value, null);
				}
			}
		}

		#endregion

		void IImageCanvasView.ResetZoom()
		{
			TheCanvas.ResetZoom(false);
		}

		void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
		{
			TheCanvas.DefaultLineWidthMultiplier = multiplier;
			CameraImagePanel.LineWidthMultiplier = multiplier;
		}

		#region Event handlers

		private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
		{
			TheCanvas.ResetZoom(false);
			// Marking the event handled keeps the double-click from being processed further.
			e.Handled = true;
		}

		private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
		{
			if (_viewModel == null) return;

			// While the flag is set, ViewModel_OnPropertyChanged ignores the change this
			// assignment raises, so the same rectangles are not written back to the overlay.
			_updateAlignmentGridsInProgress = true;
			_viewModel.AlignmentGrids = e.Rectangles.ToArray();
			_updateAlignmentGridsInProgress = false;
		}

		private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object sender, EventArgs e)
		{
			// The alignment control shows only when the grid button is checked and the
			// secondary-cameras button is not. For example, both checked hides it.
			TheCanvas.ImageOverlay.ShowAlignmentControl =
				CameraImagePanel.IsShowAlignmentGridButtonChecked &&
				!CameraImagePanel.IsShowSecondaryCamerasButtonChecked;

			TheCanvas.Refresh();
		}

		private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object sender, EventArgs e)
		{
			TheCanvas.Refresh();
		}

		private void ViewModel_OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_viewModel == null) return;

			// Only AlignmentGrids changes are acted on. A null value leaves the overlay's
			// rectangles as they are.
			if (e.PropertyName != nameof(IStereoPoseCalibrationGridSingleStrategyVm.AlignmentGrids)) return;

			if (_updateAlignmentGridsInProgress) return;
			if (_viewModel.AlignmentGrids == null) return;

			TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
			TheCanvas.Refresh();
		}

		#endregion

		private bool _firstLoaded;
		private bool _updateAlignmentGridsInProgress;
		
		/// <summary>
		/// Runs from the window's Closed handler and releases the canvas.
		/// </summary>
		public void Dispose()
		{
			TheCanvas.Release();
		}
	}
}
