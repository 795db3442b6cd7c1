/*
 * Hosts the post-process evaluation page and connects its panels and radio buttons to the page
 * view model. The constructor hands the camera canvas and the graph controls to the child view
 * models. It then listens to three visibility flags through weak property-change subscriptions.
 * The flags and the radio buttons are kept in sync in both directions, and the shared
 * _settingIsShown guard stops each direction from re-triggering the other. The grid splitter
 * handlers stop dragging once the splitter would overlap the options expander.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MideNia.PostProcess.ViewModels;
using WpfCanvas.Services.Manipulators;

namespace MideNia.PostProcess.Views;

public partial class PostProcessEvaluationPage : UserControl
{
    private readonly IPostProcessEvaluationPageViewModel _vm;
    /// <summary>
    /// Horizontal distance from the splitter's left edge to the mouse when dragging started; the
    /// drag limit adds it.
    /// </summary>
    private double _gridSplitterXOffset;
    private bool _settingIsShown;

    public PostProcessEvaluationPage(IPostProcessEvaluationPageViewModel viewModel)
    {
        InitializeComponent();

        _vm = viewModel;
        DataContext = viewModel;

        TheCameraPanel.ProbeCanvasView.Interactivity = MarkerInteractivity.Select;
        viewModel.CameraPanelViewModel.SetCanvas(TheCameraPanel.ProbeCanvasView);
        viewModel.GraphPanelViewModel.InitializeGraph(TheGraphPanel);
        viewModel.AdjustableGraphPanelViewModel.InitializeGraph(TheAdjustableGraphPanel);
        viewModel.SpectrumPanelViewModel.InitializeGraph(TheSpectrumPanel);

        // PropertyChangedEventManager holds the handler weakly and filters by property name, so
        // only these three flags reach OnViewModelPropertyChanged.
        PropertyChangedEventManager.AddHandler(viewModel, new EventHandler<PropertyChangedEventArgs>(OnViewModelPropertyChanged), nameof(IPostProcessEvaluationPageViewModel.Is3DGraphShown));
        PropertyChangedEventManager.AddHandler(viewModel, new EventHandler<PropertyChangedEventArgs>(OnViewModelPropertyChanged), nameof(IPostProcessEvaluationPageViewModel.IsSpectrumShown));
        PropertyChangedEventManager.AddHandler(viewModel, new EventHandler<PropertyChangedEventArgs>(OnViewModelPropertyChanged), nameof(IPostProcessEvaluationPageViewModel.IsAdjustableGraphShown));
        // Series is the starting view each time the control loads; checking it triggers
        // RadioBtn_OnCheckedChanged, which clears all three view-model flags.
        Loaded += (_, _) => { SeriesRdBtn.IsChecked = true; };
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Set while RadioBtn_OnCheckedChanged is writing the flags, so button changes that come
        // from the view model's echo are ignored.
        if(_settingIsShown)
            return;

        if(e.PropertyName == nameof(IPostProcessEvaluationPageViewModel.Is3DGraphShown))
        {
            _settingIsShown = true;
            if(_vm.Is3DGraphShown)
                VisualizationRdBtn.IsChecked = true;
            else if(VisualizationRdBtn.IsChecked == true)
                SeriesRdBtn.IsChecked        = true;
            _settingIsShown = false;
        }
        else if(e.PropertyName == nameof(IPostProcessEvaluationPageViewModel.IsSpectrumShown))
        {
            _settingIsShown = true;
            if(_vm.IsSpectrumShown)
                SpectrumRdBtn.IsChecked = true;
            else if(SpectrumRdBtn.IsChecked == true)
                SeriesRdBtn.IsChecked   = true;
            _settingIsShown = false;
        }
        else if(e.PropertyName == nameof(IPostProcessEvaluationPageViewModel.IsAdjustableGraphShown))
        {
            _settingIsShown = true;
            if(_vm.IsAdjustableGraphShown)
                AnalysisRdBtn.IsChecked = true;
            else if(AnalysisRdBtn.IsChecked == true)
                SeriesRdBtn.IsChecked   = true;
            _settingIsShown = false;
        }
    }

    private void GridSplitter_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        var splitter = (GridSplitter)sender;
        _gridSplitterXOffset = e.GetPosition(splitter).X;
    }

    private void GridSplitter_OnPreviewMouseMove(object sender, MouseEventArgs e)
    {
        var dragXPos = e.GetPosition(DockPanel).X;
        // Right edge of the options expander, margins included, plus the grab offset. Example:
        // expander at x 10, width 200, margins 5 and 5, offset 3 gives a limit of 223, so a drag
        // to 220 is blocked.
        var optionsExpanderRightPos = OptionsExpander.TransformToAncestor(DockPanel).Transform(new Point(0, 0)).X + OptionsExpander.ActualWidth + OptionsExpander.Margin.Left + OptionsExpander.Margin.Right + _gridSplitterXOffset;

        if (dragXPos <= optionsExpanderRightPos)
            e.Handled = true;
    }

    private void RadioBtn_OnCheckedChanged(object sender, RoutedEventArgs e)
    {
        // IsInitialized skips checked events raised while the XAML is loading, before _vm is
        // assigned.
        if(!IsInitialized || _settingIsShown)
            return;

        _settingIsShown = true;
        // Each assignment raises PropertyChanged; the guard makes OnViewModelPropertyChanged
        // return at once, so the buttons are not rewritten mid-update.
        _vm.Is3DGraphShown          = VisualizationRdBtn.IsChecked == true;
        _vm.IsAdjustableGraphShown  = AnalysisRdBtn.IsChecked      == true;
        _vm.IsSpectrumShown         = SpectrumRdBtn.IsChecked      == true;
        _settingIsShown             = false;
    }
}
