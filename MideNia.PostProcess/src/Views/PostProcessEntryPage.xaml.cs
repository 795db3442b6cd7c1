/*
 * Shows the entry page where a probe type is chosen for a camera view, hiding probe types that the
 * license, the 2D or 3D mode or the camera count rule out. Both arguments are required, and the
 * camera panel view model is given the probe canvas. Three view model properties go to one handler
 * through PropertyChangedEventManager: a probe type reset to None cancels the panel selection, and
 * a change in Is3D or CameraOrPairCount runs the probe filter again, as the first Loaded does.
 * Choosing a probe sets the canvas cursor and the view model probe type. The grid splitter
 * handlers keep the splitter out of the options panel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Privenex.Application.Requests.Methods.Dtos;
using MideNia.PostProcess.ViewModels;
using MideNia.Common.Canvas;
using MideNia.Common.Canvas.ViewModels;
using MideNia.Common.Canvas.Views.Controls;
using Sentinel.Licensing;

namespace MideNia.PostProcess.Views
{
    /// <summary>
    /// Interaction logic for PostProcessEntryPage.xaml
    /// </summary>
    public partial class PostProcessEntryPage
    {
        /// <summary>
        /// Held so the property change handler can re-filter probes with the current Is3D and
        /// CameraOrPairCount.
        /// </summary>
        private readonly IPostProcessEntryPageViewModel _vm;
        private readonly ILicenseManager _licenseManager;
        /// <summary>Constructor.</summary>
        public PostProcessEntryPage(IPostProcessEntryPageViewModel vm, ILicenseManager licenseManager)
        {
            InitializeComponent();

            _vm = vm ?? throw new ArgumentNullException(nameof(vm));
            _licenseManager = licenseManager ?? throw new ArgumentNullException(nameof(licenseManager));

            DataContext = _vm;

            _vm.CameraPanelViewModel.SetCanvas(TheCameraPanel.ProbeCanvasView);

            // PropertyChangedEventManager holds weak subscriptions, each filtered to one property
            // name, so all three names reach the same handler.
            PropertyChangedEventManager.AddHandler(vm.CameraPanelViewModel, OnViewModelPropertyChanged, nameof(ICameraPanelViewModel.EntryProbeType));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof (vm.Is3D));
            PropertyChangedEventManager.AddHandler(vm, OnViewModelPropertyChanged, nameof (vm.CameraOrPairCount));

            // The probe filter first runs on Loaded, using the constructor arguments; later
            // changes arrive through OnViewModelPropertyChanged.
            Loaded += (s, e) =>
            {
                ProbeTypeSelectionPanel.HideNotSupportedProbes(licenseManager, vm.Is3D, vm.CameraOrPairCount);

            };
        }

        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // If the view model wants to reset the probe selection, do it
            if (e.PropertyName == nameof(ICameraPanelViewModel.EntryProbeType) && _vm.CameraPanelViewModel.EntryProbeType == ProbeTypeDto.None)
            {
                ProbeTypeSelectionPanel.CancelSelection();
            }
            else if (e.PropertyName == nameof(IPostProcessEntryPageViewModel.Is3D) || e.PropertyName == nameof(IPostProcessEntryPageViewModel.CameraOrPairCount))
            {
                ProbeTypeSelectionPanel.HideNotSupportedProbes(_licenseManager, _vm.Is3D, _vm.CameraOrPairCount);
            }
        }

        // When selected probe type changes, update view model and cursor on camera
        private void ProbeTypeSelectionPanel_OnSelectedProbeTypeChanged(object sender, ProbeTypeSelectionChangedEventArgs e)
        {
            // A cross cursor is shown only while some probe type is selected; None restores the
            // default cursor by clearing CanvasCursor.
            TheCameraPanel.ProbeCanvasView.CanvasCursor = e.ProbeType == ProbeTypeDto.None ? null : Cursors.Cross;

            // Set view model probe type
            _vm.CameraPanelViewModel.EntryProbeType = e.ProbeType;
        }

        // Mouse offset within the grid splitter when dragging starts
        double gridSplitterXOffset;
        /// <summary>
        /// Records where in the splitter the press landed, so the move check measures from the
        /// splitter's left edge and not from the mouse.
        /// </summary>
        private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var gridSplitter = (GridSplitter)sender;

            gridSplitterXOffset = e.GetPosition(gridSplitter).X;
        }

        // Restrict overlap of splitter and optionPanel that can occur when using rotated video
        private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Left limit = options panel left edge in DockPanel + its width + both margins + the
            // press offset; with edge 0, width 300, margins 10 and 10 and offset 4 the limit is
            // 324, so a move to x 320 is marked handled while x 330 goes through.
            var posDockPanel = e.GetPosition(DockPanel).X;

            var leftBorderSplitterPos = OptionsPanel.TransformToAncestor(DockPanel).Transform(new Point(0, 0)).X
                                     + OptionsPanel.ActualWidth
                                     + OptionsPanel.Margin.Left
                                     + OptionsPanel.Margin.Right
                                     + gridSplitterXOffset;

            if (posDockPanel <= leftBorderSplitterPos)
            {
                e.Handled = true;
            }
        }
    }
}
