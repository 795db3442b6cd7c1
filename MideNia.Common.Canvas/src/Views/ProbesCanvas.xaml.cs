/*
 * Code-behind for a WPF image canvas on which probes (points, lines, polygons, nets, rosettes,
 * ladders) are placed and edited with the mouse, connecting the canvas control, the camera image
 * panel and an IProbesCanvasViewModel taken from DataContext. Mouse-down adds a probe of the view
 * model's EntryProbeType, or adds a custom point or net node with Ctrl. Mouse-move inserts inner
 * vertices while an edge is dragged. Mouse-up removes, merges or commits positions through the
 * view model's commands. Canvas selection and view model selection are kept in step in both
 * directions, with flag fields stopping each side from echoing the other's change back. Image
 * display, rotation, zoom and video recording requests from the interfaces are passed straight to
 * the canvas.
 */
#nullable disable

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Infrastructure;
using MideNia.Common.Canvas.Notifications;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.ViewModels.Probes;
using MideNia.Common.Canvas.ViewModels.Probes.Common;
using GalriNor.Types.Calibration;
using GalriNor.Types.Geometry;
using GalriNor.Types.Grid;
using Prism.Commands;
using WpfCanvas;
using WpfCanvas.Common;
using WpfCanvas.Common.DataTypes.EventArgs;
using WpfCanvas.Common.Overlays.Elements;
using WpfCanvas.Common.Overlays.Elements.ViewModels;
using WpfCanvas.Overlays;
using WpfCanvas.Overlays.Markers.ViewModels;
using WpfCanvas.Services.Manipulators;
using WpfCanvas.Services.Rendering;
using Utils.Common.Extensions;

namespace MideNia.Common.Canvas.Views
{
    public sealed partial class ProbesCanvas: IVideoRecorderCanvasView, IImageCanvasView, IDisposable
    {
        /// <summary>
        /// Bindable cursor for the canvas, with a null default; the CanvasCursor wrapper below
        /// reads and writes it through GetValue and SetValue.
        /// </summary>
        public static readonly DependencyProperty CanvasCursorProperty =
            DependencyProperty.Register(nameof(CanvasCursor), typeof(Cursor), typeof(ProbesCanvas), new PropertyMetadata(null));

        /// <summary>
        /// Set by the first Loaded event so that the window's Closed handler is hooked only once,
        /// even if Loaded fires again.
        /// </summary>
        private bool _firstLoaded = false;
        /// <summary>
        /// View model taken from DataContext. Stays null until a non-null DataContext arrives, and
        /// most handlers return early while it is null.
        /// </summary>
        private IProbesCanvasViewModel _viewModel = null;
        /// <summary>
        /// Overlay fields are looked up by type in OnInitialized and may stay null when the canvas
        /// has no overlay of that type. Code using them checks for null first.
        /// </summary>
        private PointMarkerOverlay _pointOverlay = null;
        private PointMarkerOverlay _anchorPointOverlay = null;
        private LineOverlay _lineOverlay = null;
        private ExtremeLineOverlay _extremeLineOverlay = null;
        private RodLineOverlay _rodLineOverlay = null;
        private TransLineOverlay _transLineOverlay = null;
        private CrackLineOverlay _crackProbeOverlay = null;
        private BendLineOverlay _bendLineOverlay = null;
        private TorsionLineOverlay _torsionLineOverlay = null;
        private PolygonOverlay _dicAreaOverlay = null;
        private NetOverlay _netOverlay = null;
        private RosetteOverlay _rosetteOverlay = null;
        private LadderOverlay _valsaBexoolOverlay = null;
        /// <summary>
        /// True from a left mouse-down that adds a probe until the next mouse-up, so that the
        /// Shift-release path in TheCanvas_OnCanvasMouseUp does not treat the new probe as a delete
        /// request.
        /// </summary>
        private bool _addProbeInProgress = false;
        /// <summary>
        /// Set while TheCanvas_OnImageAlignmentChanged writes rectangles into the view model, so
        /// ViewModelOnPropertyChanged does not push the same rectangles back into the overlay.
        /// </summary>
        private bool _updateAlignmentGridsInProgress = false;
        /// <summary>
        /// Set while TheCanvas_OnSelectedElementChanged assigns SelectedMarkerViewModel, so a null
        /// assignment coming from the canvas does not clear the canvas selection again.
        /// </summary>
        private bool _selectedElementChanging = false;

        private ImageCanvasRotationDto _canvasRotation = ImageCanvasRotationDto.None;

        /// <summary>
        /// Five-step colour scale from blue through cyan, green and yellow to red. OnInitialized
        /// passes it to the extreme-line, rod-line, bend-line, DIC-area and net overlays.
        /// </summary>
        private readonly Color[] _colorScale =
        [
            Color.FromRgb(0, 0, 255),
            Color.FromRgb(0, 255, 255),
            Color.FromRgb(0, 255, 0),
            Color.FromRgb(255, 255, 0),
            Color.FromRgb(255, 0, 0)
        ];

        public Cursor CanvasCursor
        {
            get => (Cursor)GetValue(CanvasCursorProperty);
            set => SetValue(CanvasCursorProperty, value);
        }
        
        /// <summary>
        /// The constructor does no view model or panel wiring when the control is hosted in the
        /// designer.
        /// </summary>
        public ProbesCanvas()
        {
            InitializeComponent();

            //Visual style in the visual designer window.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;
            
            // On each DataContext change, the handlers on the previous view model and on the
            // camera panel are detached before new ones are attached, so that events are not
            // delivered twice.
            DataContextChanged +=
                (s, e) =>
                {
                    if (_viewModel != null)
                    {
                        _viewModel.PropertyChanged -= ViewModelOnPropertyChanged;
                        CameraImagePanel.ShowAlignmentGridButtonCheckedChanged -=
                            CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
                        CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged -=
                            CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged;
                        CameraImagePanel.UnlockCoordinateSystemButtonCheckedChanged -=
                            CameraImagePanel_OnUnlockCoordinateSystemButtonCheckedChanged;
                            CameraImagePanel.MultipleProbeSelectionButtonCheckedChanged -= CameraImagePanel_OnMultipleProbeSelectionButtonCheckedChanged;
                    }
                    
                    // The cast requires DataContext to be null or an IProbesCanvasViewModel; any
                    // other type throws InvalidCastException.
                    IProbesCanvasViewModel viewmodel = (IProbesCanvasViewModel)DataContext;
                        
                    if (viewmodel != null)
                    {
                        _viewModel = viewmodel;
                        // Gives the view model a reference back to this view before it starts
                        // listening, so it can call the IImageCanvasView and
                        // IVideoRecorderCanvasView members.
                        _viewModel.SetCanvas(this);
                        
                        _viewModel.PropertyChanged += ViewModelOnPropertyChanged;

                        // The alignment rectangles the view model already holds are copied into
                        // the image overlay at once, because ViewModelOnPropertyChanged only sees
                        // later changes.
                        if (viewmodel.AlignmentGrids != null)
                            TheCanvas.ImageOverlay.SetAlignmentRectangles(viewmodel.AlignmentGrids);
                    }

                    // Panel wiring runs even when the new DataContext is null.
                    CameraImagePanel.SetParentCanvas(this);
                    CameraImagePanel.ShowAlignmentGridButtonCheckedChanged +=
                        CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged;
                    CameraImagePanel.ShowCoordinateSystemButtonCheckedChanged +=
                        CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged;
                    CameraImagePanel.UnlockCoordinateSystemButtonCheckedChanged +=
                        CameraImagePanel_OnUnlockCoordinateSystemButtonCheckedChanged;
                    CameraImagePanel.MultipleProbeSelectionButtonCheckedChanged += CameraImagePanel_OnMultipleProbeSelectionButtonCheckedChanged;
                };
            
            Loaded += OnLoaded;
        }

        /// <summary>
        /// Ties Dispose to the window's Closed event. If no window is found on the first load, the
        /// flag is still set and no later load tries again.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_firstLoaded == false)
            {
                Window w = Window.GetWindow(this);
                if (w != null)
                    w.Closed += (s, ea) => Dispose();
                    
                _firstLoaded = true;
            }
        }

        /// <summary>
        /// Mirrors two view model properties onto the canvas. Other property names are ignored.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            switch (e.PropertyName)
            {
  
                // SelectedMarkerViewModel becoming null clears the canvas selection only when
                // markers are interactive, the selection is not a HUD element, and the change did
                // not come from TheCanvas_OnSelectedElementChanged itself.
                case nameof(IProbesCanvasViewModel.SelectedMarkerViewModel):
                    //Unselect element when panel collapses after OK is performed (and not after inner fields are changed).
                    if (_viewModel.SelectedMarkerViewModel == null
                        && TheCanvas.MarkerInteractivity != MarkerInteractivity.None
                        && TheCanvas.SelectedElement is not ISelectableHudElement
                        && _selectedElementChanging == false)
                        TheCanvas.SelectedElement = null;

                    TheCanvas.Refresh();
                    break;
                
                case nameof(IProbesCanvasViewModel.AlignmentGrids):
                    // Assignments made by TheCanvas_OnImageAlignmentChanged are skipped here
                    // through the flag. A null grid list never clears the overlay.
                    if (_updateAlignmentGridsInProgress == false && _viewModel.AlignmentGrids != null)
                    {
                        TheCanvas.ImageOverlay.SetAlignmentRectangles(_viewModel.AlignmentGrids);
                        TheCanvas.Refresh();
                    }
                    break;
                
                default:
                    break;
            }
        }

        /// <summary>
        /// Resolves each overlay once from the canvas's attachable overlays. Without an overlay of
        /// a given type, the matching field stays null and the features that use it are turned off.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            _pointOverlay = TheCanvas.AttachableOverlays.OfType<PointMarkerOverlay>().FirstOrDefault();
            // Point and anchor-point overlays share a type, so the first PointMarkerOverlay is
            // used for points and the last for anchor points. With only one attached, both fields
            // refer to the same overlay.
            _anchorPointOverlay = TheCanvas.AttachableOverlays.OfType<PointMarkerOverlay>().LastOrDefault();
            _lineOverlay = TheCanvas.AttachableOverlays.OfType<LineOverlay>().FirstOrDefault();
            _extremeLineOverlay = TheCanvas.AttachableOverlays.OfType<ExtremeLineOverlay>().FirstOrDefault();
            _extremeLineOverlay?.SetColorScale(_colorScale);
            _rodLineOverlay = TheCanvas.AttachableOverlays.OfType<RodLineOverlay>().FirstOrDefault();
            _rodLineOverlay?.SetColorScale(_colorScale);
            _torsionLineOverlay = TheCanvas.AttachableOverlays.OfType<TorsionLineOverlay>().FirstOrDefault();
            _transLineOverlay = TheCanvas.AttachableOverlays.OfType<TransLineOverlay>().FirstOrDefault();
            _crackProbeOverlay = TheCanvas.AttachableOverlays.OfType<CrackLineOverlay>().FirstOrDefault();
            _bendLineOverlay = TheCanvas.AttachableOverlays.OfType<BendLineOverlay>().FirstOrDefault();
            _bendLineOverlay?.SetColorScale(_colorScale);
            _dicAreaOverlay = TheCanvas.AttachableOverlays.OfType<PolygonOverlay>().FirstOrDefault();
            _dicAreaOverlay?.SetLinearColorScale(_colorScale);
            _netOverlay = TheCanvas.AttachableOverlays.OfType<NetOverlay>().FirstOrDefault();
            _netOverlay?.SetColorScale(_colorScale);
            _rosetteOverlay = TheCanvas.AttachableOverlays.OfType<RosetteOverlay>().FirstOrDefault();
            _valsaBexoolOverlay = TheCanvas.AttachableOverlays.OfType<LadderOverlay>().FirstOrDefault();
        }

        /// <summary>
        /// Copies the canvas selection into the view model. Exactly one selected marker becomes
        /// SelectedMarkerViewModel; zero or several give null. The correspondence-finder template
        /// side is hidden on the old probe and shown on the new one.
        /// </summary>
        private void TheCanvas_OnSelectedElementChanged(object sender, EventArgs e)
        {
            if (_viewModel == null)
                return;
            
            if(_viewModel.SelectedMarkerViewModel != null)
                _viewModel.SelectedMarkerViewModel.ShowCorrespondenceFinderTemplateSide = false;
     
            IReadOnlyList<IMarkerViewModel> sel = TheCanvas.GetSelectedMarkerViewModels();
            _selectedElementChanging = true;
            _viewModel.SelectedMarkerViewModel
                = sel.Count == 1 ? (IProbeViewModel)sel.First() : null;
            _selectedElementChanging = false;
            
            if(_viewModel.SelectedMarkerViewModel != null)
                _viewModel.SelectedMarkerViewModel.ShowCorrespondenceFinderTemplateSide = true;
        }

        /// <summary>
        /// A double click resets the zoom and marks the event handled so it goes no further.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDoubleClick(object sender, CanvasMouseButtonEventArgs e)
        {
            TheCanvas.ResetZoom(false);
            e.Handled = true;
        }

        /// <summary>
        /// Left mouse-down either adds a probe of the view model's EntryProbeType or, with
        /// EntryProbeType None and Ctrl held, adds a custom point to the selected DIC area or a
        /// node to the selected net. Does nothing while modification is disabled, for other
        /// buttons, or without a view model.
        /// </summary>
        private void TheCanvas_OnCanvasMouseDown(object sender, CanvasMouseButtonEventArgs e)
        {
            if (((IImageCanvasView)this).IsModificationDisabled)
                return;
            
            if (e.ChangedButton != MouseButton.Left)
                return;
            
            if (_viewModel == null)
                return;
            
            if(_viewModel.SelectedMarkerViewModel != null)
                _viewModel.SelectedMarkerViewModel.ShowCorrespondenceFinderTemplateSide = true;

            switch (_viewModel.EntryProbeType)
            {
                case ProbeTypeDto.None:
                    // With no probe type chosen, a click only does something when Ctrl is held,
                    // markers are mouse-editable and multiple selection is off; otherwise it is
                    // left for the canvas to handle.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                        return;
                    
                    if (TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                        return;
                    
                    if (TheCanvas.IsMultipleSelectionEnabled)
                        return;
                    
                    // Right-ctrl was added, in place of a better, but not working Space key.
                    if (_dicAreaOverlay != null && _viewModel.SelectedMarkerViewModel is DicAreaProbeViewModel vmDic && vmDic.UsesCustomPoints)
                    {
                        // Only vertices on the clicked point's camera form the polygon, and null
                        // vertices are skipped. For example, two vertices on camera 0 give a
                        // length-2 array, so the click is swallowed and nothing is added.
                        var polygon = vmDic.Vertices
                            .Where(item => item != null && item.Value.CameraIndex == e.Point.CameraIndex)
                            .Select(item => item!.Value.PointPx).ToArray();

                        if (polygon.Length < 3 || e.Point.PointPx.IntersectWithPolygon(polygon) == false)
                        {
                            e.Handled = true;
                            return;
                        }
                        
                        vmDic.AddNewCustomPoint(e.Point);
                        // Marker lookup assumes the overlay's markers are in the same order as the
                        // view models in ProbeViewModels. If IndexOf returns -1, ElementAt throws
                        // ArgumentOutOfRangeException.
                        int index = _viewModel.DicAreaProbesOverlay.ProbeViewModels.IndexOf(vmDic);
                        // The new custom point is taken to be the last one, at CustomPoints.Count
                        // - 1, and is selected so the rest of the press drags it.
                        var rosettePointElement = _dicAreaOverlay.PolygonMarkers.ElementAt(index).GetCustomPointElement(vmDic.CustomPoints.Count - 1);
                        TheCanvas.SelectedElement = rosettePointElement;
                        
                        TheCanvas.TrackMouseMove = true;
                        TheCanvas.Refresh();
                        e.Handled = true;
                        return;
                    }

                    // Right-ctrl was added, in place of a better, but not working Space key.
                    if (_netOverlay != null && _viewModel.SelectedMarkerViewModel is NetProbeViewModel vmNet)
                    {
                        // The node is added next to the closest existing node and is taken to be
                        // the last one in Geometry.Nodes, which is then selected for dragging.
                        vmNet.AddNewNodeToClosestNode(e.Point);
                        int index = _viewModel.NetProbesOverlay.ProbeViewModels.IndexOf(vmNet);
                        var rosettePointElement = _netOverlay.NetMarkers.ElementAt(index).GetNodeElement(vmNet.Geometry.Nodes.Count - 1);
                        TheCanvas.SelectedElement = rosettePointElement;
                        
                        TheCanvas.TrackMouseMove = true;
                        TheCanvas.Refresh();
                        e.Handled = true;
                        return;
                    }
                    
                    return;
                
                case ProbeTypeDto.Point:
                    // Each TryAddProbe returns false when no probe was added, and the selection is
                    // then left as it was. On success the newest marker is taken to be the last
                    // one in its overlay, and the part that the drag should move is selected (for
                    // lines, the end marker).
                    if (_viewModel.PointProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _pointOverlay?.PointMarkers.Last().SelectableElement;
                    break;
                case ProbeTypeDto.AnchorPoint:
                    if (_viewModel.AnchorPointProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _anchorPointOverlay?.PointMarkers.Last().SelectableElement;
                    break;
                
                case ProbeTypeDto.Line:
                    if (_viewModel.LineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _lineOverlay?.LineElements.Last().EndMarker;
                    break;
                
                case ProbeTypeDto.ExtremeLine:
                    if (_viewModel.ExtremeLineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _extremeLineOverlay?.LineElements.Last().EndMarker;
                    break;

                case ProbeTypeDto.RodLine:
                    if (_viewModel.RodLineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _rodLineOverlay?.LineElements.Last().EndMarker;
                    break;
                
                case ProbeTypeDto.TransLine:
                    if (_viewModel.TransLineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _transLineOverlay?.LineElements.Last().EndMarker;
                    break;
                
                case ProbeTypeDto.CrackProbe:
                    if (_viewModel.CrackProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _crackProbeOverlay?.LineElements.Last().EndMarker;
                    break;

                case ProbeTypeDto.BendLine:
                    if (_viewModel.BendLineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _bendLineOverlay?.LineElements.Last().EndMarker;
                    break;
                
                case ProbeTypeDto.TorsionLine:
                    if (_viewModel.TorsionLineProbesOverlay.TryAddProbe(e.Point))
                        TheCanvas.SelectedElement = _torsionLineOverlay?.LineElements.Last().EndMarker;
                    break;

                case ProbeTypeDto.DicArea:
                    if (_viewModel.DicAreaProbesOverlay.TryAddProbe(e.Point))
                    {
                        var lastMarker = _dicAreaOverlay?.PolygonMarkers.Last();
                        // A new DIC area selects vertex 0 with isHole false, so the drag moves its
                        // first main vertex.
                        TheCanvas.SelectedElement = lastMarker?.GetVertexElement(0, -1, false);
                    }
                    break;

                case ProbeTypeDto.Net:
                    if (_viewModel.NetProbesOverlay.TryAddProbe(e.Point))
                    {
                        var lastMarker = _netOverlay?.NetMarkers.Last();
                        TheCanvas.SelectedElement = lastMarker?.GetNodeElement(0);
                    }
                    break;
                
                case ProbeTypeDto.Rosette:
                    if (_viewModel.RosetteProbesOverlay.TryAddProbe(e.Point))
                    {
                        var lastMarker = _rosetteOverlay?.RosetteMarkers.Last();
                        TheCanvas.SelectedElement = lastMarker?.ControlElement;
                    }
                    break;
                
                case ProbeTypeDto.ValsaBexool:
                    if (_viewModel.ValsaBexoolProbesOverlay.TryAddProbe(e.Point))
                    {
                        var lastMarker = _valsaBexoolOverlay?.LadderMarkers.Last();
                        // A new ValsaBexool probe selects the ladder control point at index 5 as
                        // the drag target.
                        TheCanvas.SelectedElement = lastMarker?.GetControlPointElement(5);
                    }
                    break;
                
                // An EntryProbeType value with no case here throws, so adding a probe type to the
                // DTO needs a case here as well.
                default:
                    throw new ArgumentOutOfRangeException(nameof(_viewModel.EntryProbeType),
                        $"Unknown probe type {_viewModel.EntryProbeType}.");
            }

            //Mouse left button must be propagated to the marker, hence the hack below.
            if (TheCanvas.SelectedElement is IMouseMovableElement mouseMovable)
            {
                // The canvas has already processed this press before the new marker existed, so
                // the newly selected element gets the mouse-down itself in order to start
                // following the drag.
                mouseMovable.OnMouseDown(e);
            }
            
            TheCanvas.TrackMouseMove = true;
            
            e.Handled = true;
            // Marks the press as an add, so the matching mouse-up does not run the Shift-delete
            // branch on the new probe.
            _addProbeInProgress = true;

            // Without Ctrl, entry mode ends after one probe. Holding Ctrl keeps the same probe
            // type for the next click.
            if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
            {
                //De-select probe type, unless Ctrl is held.
                _viewModel.EntryProbeType = ProbeTypeDto.None;
            }
        }

        /// <summary>
        /// Ends every mouse press. A left release with a selection runs the Shift-remove, merge and
        /// position-commit steps. A left release on empty space commits a moved coordinate system.
        /// A right release leaves entry mode. Both buttons end mouse tracking and reset the add
        /// flag.
        /// </summary>
        private void TheCanvas_OnCanvasMouseUp(object sender, CanvasMouseButtonEventArgs e)
        {
            if (_viewModel == null)
                return;
            
            if(_viewModel.SelectedMarkerViewModel != null)
                _viewModel.SelectedMarkerViewModel.ShowCorrespondenceFinderTemplateSide = false;
            
            switch (e.ChangedButton)
            {
                case MouseButton.Left:
                {
                    IReadOnlyList<IMarkerViewModel> sel = TheCanvas.GetSelectedMarkerViewModels();
                    if (sel.Any())
                    {
                        if (TheCanvas.MarkerInteractivity == MarkerInteractivity.MouseEditable)
                        {
                            bool isShiftPressed = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                            // Shift removes parts or probes only when the release does not end a
                            // fresh add and multiple selection is off.
                            if ((!_addProbeInProgress) & isShiftPressed && TheCanvas.IsMultipleSelectionEnabled == false)
                            {
                                // The three removers are tried in order, and the first that
                                // returns true stops the chain. The others are not called, and the
                                // remaining probe's position is committed.
                                if (RemoveDicAreaElementIfPossible()
                                    || RemoveBendLineInnerPointIfPossible()
                                    || RemoveNetProbeElementIfPossible()
                                    )
                                {
                                    UpdateSelectedProbe();
                                    break;
                                }
                                
                                // Probes whose CanDeleteByShift is not true are only
                                // position-committed, never deleted by a Shift release.
                                if(_viewModel?.SelectedMarkerViewModel?.CanDeleteByShift != true)
                                {
                                    UpdateSelectedProbe();
                                    break;
                                }
                                
                                DeleteSelectedProbe();

                                break;
                            }

                            // Without Shift, a dragged net node dropped onto another node is
                            // merged first, so that the committed position reflects the merged
                            // net.
                            MergeNetProbeNodesOnOverlap();
                            
                            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                                SelectValsaBexoolPrimaryPointIfPossible();
                            
                            UpdateSelectedProbe();
                        }
                    }
                    else
                    {
                        // SingleOrDefault picks the one coordinate system overlay unlocked for
                        // manipulation. None gives null; more than one throws
                        // InvalidOperationException.
                        CoordinateSystemOverlay? csOverlay = TheCanvas.AttachableOverlays.OfType<CoordinateSystemOverlay>()
                            .SingleOrDefault(o => o.IsManipulable);
                        var vm = csOverlay?.GetSelectedMarkerVm();
                        // The coordinate system marker's view model is passed to
                        // UpdateCoordinateSystemCommand only when the command exists and accepts
                        // it.
                        if (vm != null && _viewModel.UpdateCoordinateSystemCommand != null && _viewModel.UpdateCoordinateSystemCommand.CanExecute(vm))
                            _viewModel.UpdateCoordinateSystemCommand.Execute(vm);
                    }

                    break;
                }
                case MouseButton.Right:
                    _viewModel.EntryProbeType = ProbeTypeDto.None;
                    if (TheCanvas.MarkerInteractivity == MarkerInteractivity.MouseEditable)
                        UpdateSelectedProbe();
                    break;
            }

            TheCanvas.TrackMouseMove = false;
            _addProbeInProgress = false;
        }

        /// <summary>
        /// Handles a Shift release on part of the selected DIC area. A vertex is removed only from
        /// a Free-shaped main polygon or hole. A custom point is removed by index. A hole polygon
        /// is removed whole. Returns false where nothing was changed, so the caller falls through
        /// to the whole-probe path. When the selected element matches neither case, the switch does
        /// nothing but vertex 0 is still reselected and true is returned.
        /// </summary>
        private bool RemoveDicAreaElementIfPossible()
        {
            if (_dicAreaOverlay == null || TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                return false;

            if(_viewModel?.SelectedMarkerViewModel is not DicAreaProbeViewModel selPolygonVm)
                return false;
            
            int vmIndex = _viewModel.DicAreaProbesOverlay.ProbeViewModels.IndexOf(selPolygonVm);
            // Marker lookup by index assumes overlay markers and view models are in the same
            // order, as in the other handlers.
            IPolygonMarker polygonView = _dicAreaOverlay.PolygonMarkers.ElementAt(vmIndex);

            switch (TheCanvas.SelectedElement)
            {
                case ISelectablePointElement pointElem:
                {
                    // The point corresponds to a vertex.
                    if (polygonView.IsVertex(pointElem))
                    {
                        (int elementIndex, int shapeIndex, bool isHole) = polygonView.GetVertexIndex(pointElem);
                        if (isHole)
                        {
                            if (selPolygonVm.HoleShape != DicAreaPolygonShapeDto.Free)
                                return false;
                            
                            selPolygonVm.RemoveHoleVertex(elementIndex, shapeIndex);
                            break;
                        }
                        if (selPolygonVm.MainShape != DicAreaPolygonShapeDto.Free)
                            return false;

                        // A main polygon with 3 or fewer vertices deletes the whole probe instead
                        // of leaving fewer than 3 points. For example, Shift-clicking a corner of
                        // a triangle removes the probe. False is returned here even though the
                        // probe was deleted.
                        if (selPolygonVm.Vertices.Count <= 3)
                        {
                            // Unlike holes, the main must not be empty.
                            DeleteSelectedProbe();
                            return false;
                        }

                        selPolygonVm.RemoveMainVertex(elementIndex);
                        break;
                    }

                    // A point element that is not a vertex is handled as a custom point.
                    int customPointIndex = polygonView.GetCustomPointIndex(pointElem);
                    selPolygonVm.RemoveCustomPoint(customPointIndex);
                    break;
                }

                case ISelectablePolygonElement polygonElem:
                {
                    // The point corresponds to a hole polygon.
                    (int polygonIndex, bool isHole) = polygonView.GetPolygonIndex(polygonElem);
                    // Only holes can be removed as whole polygons. Selecting the main outline
                    // returns false, and the caller decides whether to delete the probe.
                    if (isHole)
                        selPolygonVm.RemoveHole(polygonIndex);
                    else
                        return false;

                    break;
                }
            }

            // After a change, selection moves to vertex 0 with isHole false, so no element of the
            // removed part stays selected.
            TheCanvas.SelectedElement = polygonView.GetVertexElement(0, -1, false);

            return true;
        }

        /// <summary>
        /// Removes the selected inner point of the selected bend line, but only when that line's
        /// inner markers are mouse-editable. The point's index comes from the marker and is passed
        /// on without a check. Selection then moves to the first segment, and true is returned.
        /// </summary>
        private bool RemoveBendLineInnerPointIfPossible()
        {
            if (_bendLineOverlay == null || TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                return false;

            if (TheCanvas.SelectedElement is not ISelectablePointElement pointElem)
                return false;

            if(_viewModel?.SelectedMarkerViewModel is not BendLineProbeViewModel selLineVm || selLineVm.AreInnerMarkersMouseEditable == false)
                return false;
            
            int vmIndex = _viewModel.BendLineProbesOverlay.ProbeViewModels.IndexOf(selLineVm);
            IPolyLineMarker lineView = _bendLineOverlay.PolyLineMarkers.ElementAt(vmIndex);

            int innerPointIndex = lineView.GetInnerPointIndex(pointElem);
            selLineVm.RemoveInnerPoint(innerPointIndex);
            TheCanvas.SelectedElement = lineView.GetFirstSegmentElement();
            return true;
        }

        /// <summary>
        /// Removes the selected node or edge of the selected net when the view model allows it. The
        /// return value says whether anything changed, and only then does selection move to node 0.
        /// </summary>
        private bool RemoveNetProbeElementIfPossible()
        {
            if (_netOverlay == null || TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                return false;

            if(_viewModel?.SelectedMarkerViewModel is not NetProbeViewModel netProbeVm)
                return false;

            int vmIndex = _viewModel.NetProbesOverlay.ProbeViewModels.IndexOf(netProbeVm);
            INetMarker marker = _netOverlay.NetMarkers.ElementAt(vmIndex);
            
            bool changed = false;
            
            switch (TheCanvas.SelectedElement)
            {
                case ISelectablePointElement nodeElem:
                {
                    int nodeIndex = marker.GetNodeIndex(nodeElem);
                    changed = netProbeVm.RemoveNodeIfAble(nodeIndex);
                    break;
                }

                case ISelectableLineElement edgeElem:
                {
                    int edgeIndex = marker.GetEdgeIndex(edgeElem);
                    changed = netProbeVm.RemoveEdgeIfAble(edgeIndex);
                    break;
                }
            }

            if (changed)
                TheCanvas.SelectedElement = marker.GetNodeElement(0);
            
            return changed;
        }

        /// <summary>
        /// After a node drag, finds a node of the same net that the dragged node overlaps. If one
        /// exists, the two are merged through the view model and selection moves to node 0. A
        /// negative index from FindOverlappingNodeIndex means no overlap.
        /// </summary>
        private void MergeNetProbeNodesOnOverlap()
        {
            if (_netOverlay == null || TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                return;

            if (TheCanvas.SelectedElement is not ISelectablePointElement nodeElem)
                return;

            if(_viewModel?.SelectedMarkerViewModel is not NetProbeViewModel netProbeVm)
                return;
            
            int vmIndex = _viewModel.NetProbesOverlay.ProbeViewModels.IndexOf(netProbeVm);
            INetMarker marker = _netOverlay.NetMarkers.ElementAt(vmIndex);
            
            int nodeIndex = marker.GetNodeIndex(nodeElem);
            int overlappingIndex = marker.FindOverlappingNodeIndex(nodeIndex);
            if (overlappingIndex >= 0)
            {
                netProbeVm.MergeNodes(nodeIndex, overlappingIndex);
                TheCanvas.SelectedElement = marker.GetNodeElement(0);
            }
        }

        /// <summary>
        /// On a Ctrl release over a ladder control point, that point's index becomes the probe's
        /// PrimaryPointIndex, and the canvas is redrawn to show the change.
        /// </summary>
        private void SelectValsaBexoolPrimaryPointIfPossible()
        {
            if (_valsaBexoolOverlay == null || TheCanvas.MarkerInteractivity != MarkerInteractivity.MouseEditable)
                return;

            if (TheCanvas.SelectedElement is not ISelectablePointElement pointElem)
                return;

            if(_viewModel?.SelectedMarkerViewModel is not ValsaBexoolProbeViewModel valsaBexoolVm)
                return;
            
            int vmIndex = _viewModel.ValsaBexoolProbesOverlay.ProbeViewModels.IndexOf(valsaBexoolVm);
            ILadderMarker marker = _valsaBexoolOverlay.LadderMarkers.ElementAt(vmIndex);

            valsaBexoolVm.PrimaryPointIndex = marker.GetControlPointIndex(pointElem);
            
            TheCanvas.Refresh();
        }
        
        /// <summary>
        /// Dragging a selected edge with the left button inserts a point into it. The point becomes
        /// a vertex of a DIC area with a Free shape, an inner point of an editable bend line, or a
        /// new node of a net. The new point is then selected, so that the rest of the drag moves
        /// it.
        /// </summary>
        private void TheCanvas_OnCanvasMouseMove(object sender, CanvasMouseEventArgs e)
        {
            //Inner markers of line, polygon and net are added by dragging an edge with the left mouse button.
            if (WpfCanvas.CanvasControl.IsMouseLeftButtonPressed 
                && TheCanvas.MarkerInteractivity == MarkerInteractivity.MouseEditable 
                && TheCanvas.SelectedElement is ISelectableLineElement edgeElem)
            {
                bool changed = false;
                
                if (_dicAreaOverlay != null
                    && _viewModel?.SelectedMarkerViewModel is DicAreaProbeViewModel polyVm)
                {
                    int polyVmIndex = _viewModel.DicAreaProbesOverlay.ProbeViewModels.IndexOf(polyVm);
                    IPolygonMarker polygonView = _dicAreaOverlay.PolygonMarkers.ElementAt(polyVmIndex);

                    (int edgeIndex, int shapeIndex, bool isHole) = polygonView.GetEdgeIndex(edgeElem);
                    // The new vertex goes right after the edge's start vertex. For example,
                    // dragging edge 2 (between vertex 2 and vertex 3) inserts the vertex at index
                    // 3.
                    int index = edgeIndex + 1;
                    
                    if (isHole && polyVm.HoleShape == DicAreaPolygonShapeDto.Free)
                    {
                        polyVm.AddNewHoleVertex(e.Point, index, shapeIndex);
                        changed = true;
                    }
                    else if (!isHole && polyVm.MainShape == DicAreaPolygonShapeDto.Free)
                    {
                        polyVm.AddNewMainVertex(e.Point, index);
                        changed = true;
                    }
                    
                    // When the shape is not Free nothing is inserted, but the event is still
                    // marked handled below.
                    if (changed)
                    {
                        IMouseMovableElement vertex = polygonView.GetVertexElement(index, shapeIndex, isHole);
                        TheCanvas.SelectedElement = vertex;
                    }
                }

                else if (_bendLineOverlay != null
                    && _viewModel?.SelectedMarkerViewModel is BendLineProbeViewModel bentLineVm
                    && bentLineVm.AreInnerMarkersMouseEditable)
                {
                    int bentLineVmIndex = _viewModel.BendLineProbesOverlay.ProbeViewModels.IndexOf(bentLineVm);
                    IPolyLineMarker bentLineView = _bendLineOverlay.PolyLineMarkers.ElementAt(bentLineVmIndex);

                    int segmentIndex = bentLineView.GetSegmentIndex(edgeElem);
                    bentLineVm.AddNewInnerPoint(e.Point, segmentIndex);
                    // The new inner point is fetched with the same index as the segment it was
                    // inserted into.
                    IMouseMovableElement innerPoint = bentLineView.GetInnerPointElement(segmentIndex);
                    TheCanvas.SelectedElement = innerPoint;
                }

                else if (_netOverlay != null
                    && _viewModel?.SelectedMarkerViewModel is NetProbeViewModel netVm)
                {
                    int netVmVmIndex = _viewModel.NetProbesOverlay.ProbeViewModels.IndexOf(netVm);
                    INetMarker netView = _netOverlay.NetMarkers.ElementAt(netVmVmIndex);

                    int edgeIndex = netView.GetEdgeIndex(edgeElem);
                  netVm.AddNewNodeOnEdge(e.Point, edgeIndex);
                  // The new node is taken to be the last one in Geometry.Nodes.
                  IMouseMovableElement node = netView.GetNodeElement(netVm.Geometry.Nodes.Count - 1);
                  TheCanvas.SelectedElement = node;
                }

                else
                    return;
              
                TheCanvas.TrackMouseMove = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Keys for moving between images and the S toggle for secondary cameras work even while
        /// modification is disabled. Only Delete is blocked. Left and Down go to the previous
        /// image, Up and Right to the next, and PageUp and PageDown take the large steps. Home and
        /// End are matched but do nothing.
        /// </summary>
        private void TheCanvas_OnKeyDown(object sender, KeyEventArgs e)
        {
            IImageCanvasView view = this;
            switch (e.Key)
            {
                case Key.Left:
                case Key.Down:
                    EventNotifier.Publish(new CanvasSkipPrevImageNotification());
                    e.Handled = true;
                    break;
                case Key.Up:
                case Key.Right:
                    EventNotifier.Publish(new CanvasSkipNextImageNotification());
                    e.Handled = true;
                    break;
                case Key.PageUp:
                    EventNotifier.Publish(new CanvasLargeSkipNextImageNotification());
                    e.Handled = true;
                    break;
                case Key.PageDown:
                    EventNotifier.Publish(new CanvasLargeSkipPrevImageNotification());
                    e.Handled = true;
                    break;
                case Key.S:
                    // S only switches secondary cameras when the view model reports paired
                    // cameras. Otherwise the key stays unhandled.
                    if (_viewModel?.HasPairedCameras == true)
                    {
                        _viewModel.AreSecondaryCamerasShown = !_viewModel.AreSecondaryCamerasShown;
                        e.Handled = true;
                    }

                    break;
                case Key.End:
                    break;
                case Key.Home:
                    break;
            }

            if (view.IsModificationDisabled)
                return;
            
            if (e.Key == Key.Delete)
            {
                DeleteSelectedProbe();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the rectangles the user adjusted in the image overlay into the view model. The
        /// flag stops ViewModelOnPropertyChanged from writing them straight back.
        /// </summary>
        private void TheCanvas_OnImageAlignmentChanged(object sender, ImageRectangleChangedEventArgs e)
        {
            if (_viewModel == null)
                return;

            _updateAlignmentGridsInProgress = true;
            _viewModel.AlignmentGrids = e.Rectangles.ToArray();
            _updateAlignmentGridsInProgress = false;
        }

        
        
        /// <summary>
        /// Runs UpdateProbePositionCommand for every selected probe the command accepts, which
        /// commits positions changed on the canvas. Nothing happens without a view model, a
        /// selection or a command.
        /// </summary>
        private void UpdateSelectedProbe()
        {
            if (_viewModel == null)
                return;
            
            IReadOnlyList<IMarkerViewModel> sel = TheCanvas.GetSelectedMarkerViewModels();
            if (!sel.Any())
                return;
            
            DelegateCommand<IProbeViewModel>? cmd = _viewModel.UpdateProbePositionCommand;

            // The foreach casts each selected marker view model to IProbeViewModel, so every
            // selected marker must be a probe.
            foreach (IProbeViewModel vm in sel)
            {
                if (cmd != null && cmd.CanExecute(vm))
                    cmd.Execute(vm);
            }
        }
        
        /// <summary>
        /// Runs DeleteProbeCommand for every selected probe it accepts, in the same way as
        /// UpdateSelectedProbe.
        /// </summary>
        private void DeleteSelectedProbe()
        {
            if (_viewModel == null)
                return;
            
            IReadOnlyList<IMarkerViewModel> sel = TheCanvas.GetSelectedMarkerViewModels();
            if (!sel.Any())
                return;
            
            DelegateCommand<IProbeViewModel>? cmd = _viewModel.DeleteProbeCommand;

            foreach (IProbeViewModel vm in sel)
            {
                if (cmd != null && cmd.CanExecute(vm))
                    cmd.Execute(vm);
            }
        }
        
        private void CameraImagePanel_OnShowAlignmentGridButtonCheckedChanged(object? sender, EventArgs e)
        {
            // The alignment grid is drawn only when its button is checked and secondary cameras
            // are not shown.
            TheCanvas.ImageOverlay.ShowAlignmentControl =
                CameraImagePanel.IsShowAlignmentGridButtonChecked && !CameraImagePanel.IsShowSecondaryCamerasButtonChecked;
            TheCanvas.Refresh();
        }

        private void CameraImagePanel_OnShowCoordinateSystemButtonCheckedChanged(object? sender, EventArgs e)
        {
            TheCanvas.Refresh();
        }

        private void CameraImagePanel_OnUnlockCoordinateSystemButtonCheckedChanged(object? sender, EventArgs e)
        {
            // First() throws InvalidOperationException when the canvas has no coordinate system
            // overlay. Checking the unlock button lets the overlay be dragged, which
            // TheCanvas_OnCanvasMouseUp then commits.
            CoordinateSystemOverlay csOverlay = TheCanvas.AttachableOverlays.OfType<CoordinateSystemOverlay>().First();
            csOverlay.IsManipulable = CameraImagePanel.IsUnlockCoordinateSystemButtonChecked;
            
            TheCanvas.Refresh();
        }

        private void CameraImagePanel_OnMultipleProbeSelectionButtonCheckedChanged(object? sender, EventArgs e)
        {
            TheCanvas.IsMultipleSelectionEnabled = CameraImagePanel.IsMultipleProbeSelectionButtonChecked;
        }

        #region Marker interactivity

        /// <summary>
        /// Gives direct access to the canvas's marker interactivity mode. It overlaps the two
        /// boolean mouse properties below.
        /// </summary>
        public MarkerInteractivity Interactivity
        {
            get => TheCanvas.MarkerInteractivity;
            set => TheCanvas.MarkerInteractivity = value;
        }

        #endregion

        #region IImageCanvasView implementation

        /// <summary>
        /// Checked by mouse-down and the Delete key to block edits. Moving between images still
        /// works while it is set.
        /// </summary>
        bool IImageCanvasView.IsModificationDisabled { get; set; } = false;

        /// <summary>
        /// Both boolean properties write the one MarkerInteractivity value, so setting one true
        /// turns the other off. Setting either false gives None even when the other mode was
        /// active; for example, CanSelectMarkersByMouse = false also turns off editing.
        /// </summary>
        bool IImageCanvasView.CanEditMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.MouseEditable;
            set => TheCanvas.MarkerInteractivity =
                value ? MarkerInteractivity.MouseEditable : MarkerInteractivity.None;
        }

        bool IImageCanvasView.CanSelectMarkersByMouse
        {
            get => TheCanvas.MarkerInteractivity == MarkerInteractivity.MouseSelectable;
            set => TheCanvas.MarkerInteractivity =
                value ? MarkerInteractivity.MouseSelectable : MarkerInteractivity.None;
        }

        /// <summary>
        /// Sizes the image overlay for each camera. When only the shown cameras change, the zoom is
        /// saved and restored; otherwise it is reset.
        /// </summary>
        void IImageCanvasView.InitializeImages(IReadOnlyList<Size2I> cameraImageSizes, bool switchingShownCameras)
        {
            TheCanvas.ImageOverlay.InitializeForImages(cameraImageSizes);
            
            if (switchingShownCameras)
                TheCanvas.MemorizeAndRestoreZoom();
            else
                TheCanvas.ResetZoom(true);
        }

        /// <summary>
        /// Each Show* setter updates both the panel button and the image overlay so they agree. The
        /// getters read only the overlay.
        /// </summary>
        public bool ShowBrightnessIndicator
        {
            get => TheCanvas.ImageOverlay.ShowBrightnessIndicator;
            set
            {
                CameraImagePanel.IsShowBrightnessIndicatorButtonChecked = value;
                TheCanvas.ImageOverlay.ShowBrightnessIndicator = value;
            }
        }

        public bool ShowFocusTool
        {
            get => TheCanvas.ImageOverlay.ShowEdges;
            set
            {
                CameraImagePanel.IsShowFocusToolButtonChecked = value;
                TheCanvas.ImageOverlay.ShowEdges = value;
            }
        }

        public bool ShowOverUnderExposure
        {
            get => TheCanvas.ImageOverlay.ShowHighlights;
            set
            {
                CameraImagePanel.IsShowHighlightsButtonChecked = value;
                TheCanvas.ImageOverlay.ShowHighlights = value;
            }
        }

        public bool ShowAlignmentControl
        {
            get => TheCanvas.ImageOverlay.ShowAlignmentControl;
            set
            {
                CameraImagePanel.IsShowAlignmentGridButtonChecked = value;
                TheCanvas.ImageOverlay.ShowAlignmentControl = value;
            }
        }

        /// <summary>
        /// Maps the DTO rotation to a viewport rotation after storing it and informing the panel.
        /// An unknown value throws, but only after the field and the panel have already changed.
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
                        TheCanvas.RotateViewport(ViewportRotation.None);
                        break;
                    case ImageCanvasRotationDto.Left:
                        TheCanvas.RotateViewport(ViewportRotation.RotateLeftBy90Deg);
                        break;
                    case ImageCanvasRotationDto.Right:
                        TheCanvas.RotateViewport(ViewportRotation.RotateRightBy90Deg);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }
        
        void IImageCanvasView.UpdateImages(IReadOnlyList<ImageB> images)
        {
            TheCanvas.ImageOverlay.UpdateImages(images);
        }

        void IImageCanvasView.ResetZoom()
        {
            TheCanvas.ResetZoom(false);
        }
        
        void IImageCanvasView.RefreshCanvas()
        {
            TheCanvas.Refresh();
        }
        
        void IImageCanvasView.SetLineWidthMultiplier(int multiplier)
        {
            TheCanvas.DefaultLineWidthMultiplier = multiplier;
            CameraImagePanel.LineWidthMultiplier = multiplier;
        }

        #endregion

        #region IVideoRecorderCanvasView implementation
        
        /// <summary>
        /// Yields to the dispatcher at Background priority until the canvas becomes visible, then
        /// waits for ContextIdle and redraws once. Cancellation returns quietly without the redraw
        /// and does not throw.
        /// </summary>
        async Task IVideoRecorderCanvasView.WaitUntilCanvasVisibleAsync(CancellationToken cancellationToken)
        {
            while (!TheCanvas.IsVisible)
            {
                if (cancellationToken.IsCancellationRequested)
                    return;

                await Dispatcher.Yield(DispatcherPriority.Background);
            }
            
            await Dispatcher.Yield(DispatcherPriority.ContextIdle);
            TheCanvas.Refresh();
        }
        
        void IVideoRecorderCanvasView.StartVideoRecording(string filePath, int framesPerSecond,
            VideoEncoderDto encoder, string codec)
        {
            // The encoder DTO is converted to the canvas's own VideoEncoder type through ConvertTo
            // before recording starts.
            TheCanvas.VideoRecorder.Start(filePath, framesPerSecond, encoder.ConvertTo<WpfCanvas.Common.VideoEncoder>(), codec);
        }

        /// <summary>
        /// Adds the canvas's current image as one frame. Start must have been called first, and
        /// Stop ends the file.
        /// </summary>
        void IVideoRecorderCanvasView.CaptureImageToVideo()
        {
            TheCanvas.VideoRecorder.CaptureImage();
        }
        
        void IVideoRecorderCanvasView.StopVideoRecording()
        {
            TheCanvas.VideoRecorder.Stop();
        }
        
        #endregion

        /// <summary>
        /// Puts on the clipboard the image the canvas currently displays.
        /// </summary>
        public void CopyImageToClipboard()
        {
            TheCanvas.CopyDisplayedImageToClipboard();
        }
        
        /// <summary>
        ///   Releases memory allocated for image.
        /// </summary>
        public void Dispose()
        {
            // Called from the window's Closed handler set up in OnLoaded, and callable directly.
            // It hands the work to the canvas's Release.
            TheCanvas.Release();
        }
    }
}
