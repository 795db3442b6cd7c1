/*
 * Code-behind for the measurement page that hands its graph and camera controls to the panel view
 * models. It keeps the view-selection radio buttons and the view model's Is*Shown flags in step in
 * both directions. A single _settingIsShown flag guards both directions against echoing changes
 * back. It also keeps the probe list filtered by license and camera setup, stops the grid splitter
 * from being dragged over the options panel, and passes the thermal-device window its screen
 * position.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.Views.Controls;
using MideNia.Common.Graph.ViewModels;
using MideNia.Measurement.ViewModels;
using Sentinel.Licensing;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MideNia.Measurement.Views {
    /// <summary>
    /// Interaction logic for MeasurementPage.xaml
    /// </summary>
    public partial class MeasurementPage : UserControl {
        private readonly IMeasurementPageViewModel _vm;
        private readonly ILicenseManager _licenseManager;

        /// <summary>
        /// Horizontal point inside the splitter where the mouse was pressed; the move handler adds
        /// it so the limit refers to the splitter's left edge rather than the cursor.
        /// </summary>
        private double _gridSplitterXOffset;
        /// <summary>
        /// True while a sync between radio buttons and view-model flags is running. Both
        /// OnViewModelPropertyChanged and RadioBtn_OnCheckedChanged check it, so a change made by
        /// one is not fed back through the other.
        /// </summary>
        private bool _settingIsShown;

        public MeasurementPage(IMeasurementPageViewModel vm, ILicenseManager licenseManager) {
            InitializeComponent();

            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            DataContext = _vm;

            // Named controls exist only after InitializeComponent, so the panel view models can be
            // given their canvas and graph controls only from this point.
            vm.CameraPanelViewModel.SetCanvas(TheCameraPanel.ProbeCanvasView);
            vm.GraphPanelViewModel.InitializeGraph(TheGraphPanel);
            vm.AdjustableGraphPanelViewModel.InitializeGraph(TheAdjustableGraphPanel);
            vm.SpectrumPanelViewModel.InitializeGraph(TheSpectrumPanel);


            // PropertyChangedEventManager subscribes weakly, so the view model does not keep this
            // page alive. Each registration filters on one property name, and all of them go to
            // the same handler.
            PropertyChangedEventManager.AddHandler(vm.CameraPanelViewModel, OnViewModelPropertyChanged, nameof(ICameraPanelViewModel.EntryProbeType));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof(IMeasurementPageViewModel.Is3D));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof(IMeasurementPageViewModel.CameraOrPairCount));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof(IMeasurementPageViewModel.Is3DGraphShown));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof(IMeasurementPageViewModel.IsSpectrumShown));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof(IMeasurementPageViewModel.IsAdjustableGraphShown));

            // The probe list and default tab are set on Loaded, using the license and the 3D and
            // camera-count values the view model has at that moment.
            Loaded += (s, e) => {
                ProbeTypeSelectionPanel.HideNotSupportedProbes(licenseManager, vm.Is3D, vm.CameraOrPairCount);
                SeriesRdBtn.IsChecked = true;
            };
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(ICameraPanelViewModel.EntryProbeType)) {
                // The VM can reset the probe selection internally. Only sync the selection panel when the
                // reset actually happened; otherwise we could overwrite a newly selected probe type with the cleared value.
                if (_vm.CameraPanelViewModel.EntryProbeType == ProbeTypeDto.None) {
                    ProbeTypeSelectionPanel.CancelSelection();
                }
            } else if (e.PropertyName == nameof(IMeasurementPageViewModel.Is3D) || e.PropertyName == nameof(IMeasurementPageViewModel.CameraOrPairCount)) {
                // Any change in 3D mode or camera count refilters the probe types against the
                // license.
                ProbeTypeSelectionPanel.HideNotSupportedProbes(_licenseManager, _vm.Is3D, _vm.CameraOrPairCount);
            } else if (e.PropertyName == nameof(IMeasurementPageViewModel.Is3DGraphShown) && _settingIsShown == false) {
                // Be careful of indirect recursion. Don't get caught in probabilistic bug. Namely, 
                // property changed event may be raised synchronously inside IsChecked = true handler.
                _settingIsShown = true;
                // Setting IsChecked can raise Checked synchronously, and _settingIsShown makes
                // RadioBtn_OnCheckedChanged ignore it.
                if (_vm.Is3DGraphShown) {
                    RdBtnVisualization.IsChecked = true;
                }
                else {
                    // Falls back to Series only when this button is the checked one. If another
                    // view is active, it is left as is.
                    if (RdBtnVisualization.IsChecked == true)
                        SeriesRdBtn.IsChecked = true; // De-check RdBtnVisualization
                }
                _settingIsShown = false;
            } else if (e.PropertyName == nameof(IMeasurementPageViewModel.IsSpectrumShown) && _settingIsShown == false) {
                // Same guarded pattern as the 3D graph branch, applied to the spectrum button.
                _settingIsShown = true;
                if (_vm.IsSpectrumShown) {
                    SpectrumRdBtn.IsChecked = true;
                }
                else {
                    if (SpectrumRdBtn.IsChecked == true)
                        SeriesRdBtn.IsChecked = true;
                }
                _settingIsShown = false;
            } else if (e.PropertyName == nameof(IMeasurementPageViewModel.IsAdjustableGraphShown) && _settingIsShown == false) {
                // Same guarded pattern, applied to the analysis (adjustable graph) button.
                _settingIsShown = true;
                if (_vm.IsAdjustableGraphShown) {
                    AnalysisRdBtn.IsChecked = true;
                }
                else {
                    if (AnalysisRdBtn.IsChecked == true)
                        SeriesRdBtn.IsChecked = true;
                }
                _settingIsShown = false;
            }
        }

        private void ProbeTypeSelectionPanel_OnSelectedProbeTypeChanged(object sender, ProbeTypeSelectionChangedEventArgs e) {
            // While a probe type is chosen the canvas shows a cross cursor. Choosing None resets
            // the cursor to null, which is the control's default.
            TheCameraPanel.ProbeCanvasView.CanvasCursor = (e.ProbeType == ProbeTypeDto.None) ? null : Cursors.Cross;
            _vm.CameraPanelViewModel.EntryProbeType = e.ProbeType;
        }

        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e) {
            var gs = (GridSplitter)sender;
            _gridSplitterXOffset = (e.GetPosition(gs).X);
        }

        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e) {
            var currentPosition = e.GetPosition(DockPanel).X;
            // The limit is the options panel's left X in the DockPanel plus its width, both
            // horizontal margins and the grab offset. For example, left 0, width 300, margins 5
            // and 5, and offset 3 give 313. Any move at or left of 313 is marked handled.
            var minPosition = OptionsPanel.TransformToAncestor(DockPanel).Transform(new Point(0, 0)).X
                              + OptionsPanel.ActualWidth + OptionsPanel.Margin.Left + OptionsPanel.Margin.Right
                              + _gridSplitterXOffset;
            if (currentPosition <= minPosition) {
                e.Handled = true;
            }
        }

        private void RadioBtn_OnCheckedChanged(object sender, RoutedEventArgs e) {
            // During InitializeComponent, Checked events can fire before _vm is assigned, and
            // IsInitialized is still false then. A set _settingIsShown means the change came from
            // the view model and must not be written back.
            if (!IsInitialized || _settingIsShown) {
                return;
            }

            _settingIsShown = true;

            // Each flag mirrors its own button, so the flags of unchecked buttons become false.
            _vm.Is3DGraphShown = (RdBtnVisualization.IsChecked == true);
            _vm.IsAdjustableGraphShown = (AnalysisRdBtn.IsChecked == true);
            _vm.IsSpectrumShown = (SpectrumRdBtn.IsChecked == true);
            _vm.IsThermalDeviceShown = (RdBtnThermal.IsChecked == true);

            // The thermal window is placed as soon as its tab is chosen, not only on the next
            // layout pass.
            if (RdBtnThermal.IsChecked == true) {
                SetThermalDeviceWindowPosition();
            }

            _settingIsShown = false;
        }

        private void Expander_OnExpandedOrCollapsed(object sender, RoutedEventArgs e) {
            var expander = (Expander)sender;
            // Collapsing the expander always hides the thermal device. Expanding it shows the
            // device again only if the thermal button is still checked.
            _vm.IsThermalDeviceShown = expander.IsExpanded ? (RdBtnThermal.IsChecked == true) : false;
        }

        private void TabPanel_OnLayoutUpdated(object sender, EventArgs e) {
            // LayoutUpdated fires often. Repositioning only while the panel is visible and the
            // thermal tab is checked keeps the window following the panel without extra work.
            if (TabPanel.IsVisible == false || RdBtnThermal.IsChecked != true) {
                return;
            }

            SetThermalDeviceWindowPosition();
        }

        private void SetThermalDeviceWindowPosition() {
            // PointToScreen returns physical pixels, and dividing by the DPI scale converts them
            // to device-independent units. For example, X 1500 at 150% scaling becomes 1000.
            // ActualWidth and ActualHeight are already device-independent and are only cut to int.
            var dpi = System.Windows.Media.VisualTreeHelper.GetDpi(this);
            var pos = TabPanel.PointToScreen(new Point(0, 0));
            _vm.SetThermalDeviceWindowPosition((int)(pos.X / dpi.DpiScaleX), (int)(pos.Y / dpi.DpiScaleY), (int)TabPanel.ActualWidth, (int)TabPanel.ActualHeight);
        }
    }

}
