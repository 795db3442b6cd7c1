/*
 * Base view model for a WPF graph panel drawn with OxyPlot. The user picks one computed value for
 * the X axis and any number of values for Y; each Y value becomes a line series, with one Y axis
 * per unit name. Activation loads the selectable values from the derived class, builds the plot,
 * applies the saved axis configuration through the mediator and subscribes to measurement
 * notifications, and deactivation tears all of this down. While a measurement runs, each UI timer
 * tick appends the latest values and keeps at most 100 points per series. Any change of selection
 * rebuilds the plot and saves the configuration, and a stopped measurement allows a two-click
 * linear fit on one series.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Application.Requests.Settings.Dtos;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Graph.Views;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.Mvvm;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Utils.Logger;
using Utils.Wpf.Ui.Dialogs;

namespace MideNia.Common.Graph.ViewModels;

[SuppressMessage("ReSharper", "VirtualMemberNeverOverridden.Global")]
public abstract class AdjustableGraphPanelViewModelBase<TComputedValueDescriptionDto> : IDataGraphViewModel, IMethodSpecificViewModel, IActivatableViewModel, INotifyPropertyChanged
    where TComputedValueDescriptionDto : class, IComputedValuesDescriptionDto {
    private static readonly ILogger Log = LogManager.GetLogger(typeof(AdjustableGraphPanelViewModelBase<TComputedValueDescriptionDto>));

    /// <summary>
    /// Applied only when AddDataPointForMoment is called with limitNumberOfPoints set, as the timer
    /// path does; the oldest points are dropped first.
    /// </summary>
    private const int MaxGraphPointCountInRunTime = 100;
    /// <summary>
    /// Screen-space distance passed to GetSeriesFromPoint when a click in fit mode did not hit a
    /// line series directly.
    /// </summary>
    private const double SeriesHitTestTolerance = 20.0;
    /// <summary>
    /// Assigned by InitializeGraph; until then cursor changes are skipped.
    /// </summary>
    private IDataGraphView? _graphView;
    private readonly LinearAxis _xAxis;
    private readonly TextAnnotation _fitResultAnnotation;
    /// <summary>
    /// One axis per unit name, used as the axis key. ClearPlot clears it together with
    /// PlotModel.Axes so that both stay in step.
    /// </summary>
    private readonly Dictionary<string, LinearAxis> _yAxesByUnitName = new();
    private IReadOnlyList<SelectableComputedValueViewModel> _availableSeries = Array.Empty<SelectableComputedValueViewModel>();
    private SelectableComputedValueViewModel? _selectedXAxisSeries;
    /// <summary>
    /// Fit selection state: the series chosen by the first click, its original stroke thickness for
    /// restoring, and whether the next click completes the pair.
    /// </summary>
    private LineSeries? _fitTargetLineSeries;
    /// <summary>
    /// Set while RefreshAvailableSeriesAsync assigns SelectedXAxisSeries, so that the setter does
    /// not start a rebuild and commit of its own.
    /// </summary>
    private bool _isRefreshInProgress;
    /// <summary>
    /// Once a timer tick fails, later ticks are skipped until activation or a Started notification
    /// resets this.
    /// </summary>
    private bool _loopErrorOccurred;
    private bool _isAwaitingSecondPoint;
    private double? _previousTargetStrokeThickness;
    private bool _isLinearFitSelectionModeEnabled;
    private bool _isSuspended;

    public event PropertyChangedEventHandler? PropertyChanged;

    public PlotModel PlotModel { get; } = new PlotModel();

    public PlotController PlotController { get; } = new PlotController();

    /// <summary>
    /// The timer handler is attached through WeakEventManager, so the timer holds no strong
    /// reference to this view model. The X axis title starts as "X" because no X series is selected
    /// yet.
    /// </summary>
    protected AdjustableGraphPanelViewModelBase(IMediator mediator, IUiUpdateTimer uiTimer) {
        Mediator = mediator ?? throw new ArgumentNullException(nameof(mediator));

        System.Windows.WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);

        // The fit series and the annotation are created once and reused; ClearPlot removes them
        // from the plot and BuildGraph adds them back.
        FitSelectionPointsSeries = OxyPlotHelper.CreateScatterSeries(OxyColors.Black, true, MarkerType.Cross);
        FitLineSeries = OxyPlotHelper.CreateLineSeries(string.Empty, OxyColors.Black);
        FitLineSeries.LineStyle = LineStyle.Dash;
        FitLineSeries.StrokeThickness = 2;
        _fitResultAnnotation = new TextAnnotation {
            Text = string.Empty,
            Stroke = OxyColors.Undefined,
            TextHorizontalAlignment = HorizontalAlignment.Center,
            TextVerticalAlignment = VerticalAlignment.Bottom
        };

        _xAxis = new LinearAxis {
            Title = GetXAxisTitle(SelectedXAxisSeries),
            Position = AxisPosition.Bottom,
            MajorGridlineStyle = LineStyle.None,
            MinorGridlineStyle = LineStyle.None,
        };

        // Right-button panning is replaced by a custom PanManipulator that is told whether fit
        // mode is on; left clicks go to HandlePlotMouseDown.
        PlotController.Unbind(PlotCommands.PanAt);
        PlotController.BindMouseDown(OxyMouseButton.Right, new DelegatePlotCommand<OxyMouseDownEventArgs>(HandlePlotPanAt));
        PlotController.BindMouseDown(OxyMouseButton.Left, new DelegatePlotCommand<OxyMouseDownEventArgs>(HandlePlotMouseDown));

        // Keeps the visibility of the fit visuals in step with the target series before each plot
        // update.
        PlotModel.Updating += PlotModelOnUpdating;
    }

    protected IMediator Mediator { get; }

    protected ScatterSeries FitSelectionPointsSeries { get; }

    protected LineSeries FitLineSeries { get; }

    public bool IsLinearFitSelectionModeEnabled {
        get => _isLinearFitSelectionModeEnabled;
        // Turning the mode off discards any partial or finished fit selection and redraws without
        // reloading series data; turning it on keeps the current state.
        set {
            if (_isLinearFitSelectionModeEnabled == value) {
                return;
            }

            _isLinearFitSelectionModeEnabled = value;
            NotifyPropertyChanged();

            _graphView?.SetCursor(value ? Cursors.Cross : Cursors.Arrow);

            if (value) {
                return;
            }

            ClearFitSelection();
            PlotModel.InvalidatePlot(false);
        }
    }

    /// <summary>
    /// True only while the measurement is stopped; set on activation and by each measurement
    /// notification.
    /// </summary>
    public bool IsLinearFitSelectionModeAvailable {
        get;
        private set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    public string? MethodId {
        get;
        set {
            if (string.Equals(field, value, StringComparison.Ordinal)) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    public bool Is3D {
        get;
        set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Read by the timer handler: ticks are ignored while this is false.
    /// </summary>
    public bool IsActivated {
        get;
        set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    public bool IsSuspended {
        get => _isSuspended;
        // While suspended, timer ticks still append points but skip the redraw; resuming forces a
        // full redraw with a data update, so the points gathered in the meantime appear.
        set {
            if (_isSuspended == value) {
                return;
            }

            _isSuspended = value;
            NotifyPropertyChanged();

            if (!value) {
                PlotModel.InvalidatePlot(true);
            }
        }
    }

    public bool AnySeriesSelected {
        get;
        private set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    public IReadOnlyList<SelectableComputedValueViewModel> AvailableSeries {
        get => _availableSeries;
        // The list is compared by reference, so each refresh that builds a new list raises the
        // change.
        private set {
            if (Equals(_availableSeries, value)) {
                return;
            }

            _availableSeries = value;
            NotifyPropertyChanged();
        }
    }

    public SelectableComputedValueViewModel? SelectedXAxisSeries {
        get => _selectedXAxisSeries;
        // Outside a refresh, a new X selection starts a fire-and-forget rebuild and save;
        // NotifyTask logs any failure.
        set {
            if (Equals(_selectedXAxisSeries, value)) {
                return;
            }

            _selectedXAxisSeries = value;
            NotifyPropertyChanged();

            if (!_isRefreshInProgress) {
                NotifyTask.Create(RebuildGraphAndCommitChangesAsync).WithLogger(Log);
            }

            _xAxis.Title = GetXAxisTitle(value);
        }
    }

    private bool IsMeasurementRunning {
        get;
        set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    protected bool IsMeasurementStopped {
        get;
        private set {
            if (field == value) {
                return;
            }

            field = value;
            NotifyPropertyChanged();
        }
    }

    /// <summary>
    /// Must be called by the view before activation so that cursor changes reach it. It sets the
    /// padding and adds a horizontal legend above the plot, outside its area.
    /// </summary>
    public void InitializeGraph(IDataGraphView graphView) {
        _graphView = graphView ?? throw new ArgumentNullException(nameof(graphView));
        PlotModel.Padding = new OxyThickness(0, 25, 15, 0);
        var legend = new OxyPlot.Legends.Legend {
            LegendPlacement = OxyPlot.Legends.LegendPlacement.Outside,
            LegendPosition = OxyPlot.Legends.LegendPosition.TopLeft,
            LegendOrientation = OxyPlot.Legends.LegendOrientation.Horizontal,
        };
        PlotModel.Legends.Add(legend);

        OxyPlotHelper.SetDefaultColors(PlotModel);
        OxyPlotHelper.ApplyPlotModelColors(_xAxis, PlotModel);
    }

    /// <summary>
    /// Requires MethodId. BuildGraph throws unless the plot holds no series, so the previous
    /// deactivation must have cleared it. The series list is rebuilt first, keeping any earlier Y
    /// checks, and the graph is built from it before the saved configuration is applied.
    /// </summary>
    public async Task OnActivateAsync() {
        if (MethodId is null) {
            throw new InvalidOperationException("Method must be open.");
        }

        try {
            var generalSettings = await Mediator.Send(new GetGeneralSettings());

            if (generalSettings.SkiaSharpCultureSpecificFontFamily is string fontFamily) {
                PlotModel.DefaultFont = fontFamily;
            }

            await RefreshAvailableSeriesAsync();
            BuildGraph();

            var cfg = await Mediator.Send(new GetAdjustableGraphConfig(MethodId));
            // Each X or Y change made here raises property notifications, and each one starts its
            // own rebuild and save.
            UpdateSelectionFromConfig(cfg);

            var measurementStatus = await Mediator.Send(new GetMeasurementStatus(MethodId));

            // When the measurement is already stopped, the derived hook runs and the redraw below
            // is skipped; the finally block still runs.
            if (measurementStatus.IsStopped) {
                await OnMeasurementStopped();
                return;
            }

            PlotModel.InvalidatePlot(false);
        } finally {
            // Runs even if the steps above throw, so the notification subscriptions and status
            // flags are always set up. The status is queried again to reflect the state at this
            // point.
            EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);

            var measurementStatus = await Mediator.Send(new GetMeasurementStatus(MethodId));

            IsMeasurementStopped = measurementStatus.IsStopped;
            IsMeasurementRunning = measurementStatus.IsRunning;
            IsLinearFitSelectionModeAvailable = measurementStatus.IsStopped;
            _loopErrorOccurred = false;

            EventNotifier.SubscribeUi<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedNotification);
        }
    }

    /// <summary>
    /// Unsubscribes before clearing, so notifications no longer rebuild a plot that is being torn
    /// down.
    /// </summary>
    public Task OnDeactivateAsync() {
        EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
        EventNotifier.Unsubscribe<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedNotification);

        ClearGraphData();
        ClearPlot();

        foreach (var series in AvailableSeries) {
            series.PropertyChanged -= OnAvailableSeriesItemPropertyChanged;
        }

        // Sets the backing field directly. The property setter would start a rebuild and commit an
        // empty X selection to the saved configuration.
        _selectedXAxisSeries = null;
        AvailableSeries = Array.Empty<SelectableComputedValueViewModel>();

        IsLinearFitSelectionModeEnabled = false;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Hook for derived classes; called on activation when the measurement is already stopped, and
    /// on each stopped notification.
    /// </summary>
    protected virtual Task OnMeasurementStopped() {
        return Task.CompletedTask;
    }

    /// <summary>
    /// The default redraws with a data update; derived classes may load data before doing so.
    /// </summary>
    protected virtual Task OnMeasuredValuesUpdatedAsync() {
        PlotModel.InvalidatePlot(true);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Precondition: the plot has no series. Colours follow the position among the checked series,
    /// so the third checked value gets colour index 2. Series with the same unit share one Y axis.
    /// The X axis and the fit elements are added only if at least one Y series exists.
    /// </summary>
    protected void BuildGraph() {
        if (PlotModel.Series.Count != 0) {
            throw new InvalidOperationException($"Series collection must be empty, but has {PlotModel.Series.Count} item(s).");
        }

        var selectedSeries = AvailableSeries
            .Where(s => s.IsCheckedForYAxis)
            .ToList();

        var i = 0;
        foreach (var valueViewModel in selectedSeries) {
            var seriesColor = Resources.Colors.GetGraphSeriesColor(i++);
            var lineSeries = OxyPlotHelper.CreateLineSeries(valueViewModel.DisplayName, seriesColor.ToOxyColor());

            var unitName = valueViewModel.UnitName;
            var yAxis = GetOrCreateYAxis(unitName);
            lineSeries.YAxisKey = yAxis.Key;
            valueViewModel.SeriesBrush = new SolidColorBrush(seriesColor);
            PlotModel.Series.Add(lineSeries);
            OnLineSeriesAdded(lineSeries);
        }

        AnySeriesSelected = selectedSeries.Any();

        if (AnySeriesSelected) {
            _xAxis.Title = GetXAxisTitle(SelectedXAxisSeries);
            PlotModel.Axes.Add(_xAxis);
            PlotModel.Series.Add(FitSelectionPointsSeries);
            PlotModel.Series.Add(FitLineSeries);
            PlotModel.Annotations.Add(_fitResultAnnotation);
        }
    }

    protected virtual void OnLineSeriesAdded(LineSeries lineSeries) {
    }

    protected virtual void OnClearGraphData() {
    }

    /// <summary>
    /// Linear scan that skips points with a NaN Y (gaps) and keeps the first point on a tie,
    /// because the comparison is strict. With points at x = 1, 2, 4 and x = 3, the distances are 2,
    /// 1 and 1, so x = 2 is returned. Returns null if the series has no points or only NaN values.
    /// </summary>
    private static DataPoint? FindNearestPointByX(LineSeries series, double x) {
        if (series.Points is null || series.Points.Count == 0) {
            return null;
        }

        DataPoint? nearest = null;
        var best = double.MaxValue;

        foreach (var p in series.Points) {
            if (double.IsNaN(p.Y)) {
                continue;
            }

            var dx = Math.Abs(p.X - x);
            if (!(dx < best)) {
                continue;
            }

            best = dx;
            nearest = p;
        }

        return nearest;
    }

    /// <summary>
    /// Restores the target's thickness, detaches the fit visuals from any Y axis, empties them and
    /// resets the two-click state.
    /// </summary>
    private void ClearFitSelection() {
        if (_fitTargetLineSeries is not null && _previousTargetStrokeThickness.HasValue) {
            _fitTargetLineSeries.StrokeThickness = _previousTargetStrokeThickness.Value;
        }

        FitSelectionPointsSeries.YAxisKey = null;
        FitLineSeries.YAxisKey = null;
        _fitResultAnnotation.YAxisKey = null;

        FitSelectionPointsSeries.Points.Clear();
        FitLineSeries.Points.Clear();
        _fitResultAnnotation.Text = string.Empty;
        _fitTargetLineSeries = null;
        _previousTargetStrokeThickness = null;
        _isAwaitingSecondPoint = false;
    }

    /// <summary>
    /// Works only with the WPF PlotViewBase, which the custom pan manipulator needs.
    /// </summary>
    private void HandlePlotPanAt(IPlotView view, IController controller, OxyMouseDownEventArgs args) {
        if (view is not PlotViewBase plotViewBase) {
            // This command cannot be used with other IPlotView implementation.
            // ReSharper disable once LocalizableElement
            throw new InvalidOperationException($"Expected view to be of type {nameof(PlotViewBase)}, but was {view.GetType().Name}.");
        }

        var panManipulator = new PanManipulator(plotViewBase, IsLinearFitSelectionModeEnabled);
        controller.AddMouseManipulator(view, panManipulator, args);
    }

    private void HandlePlotMouseDown(IView view, IController controller, OxyMouseDownEventArgs e) {
        // A ScatterSeries is not a LineSeries, so a click on the fit markers yields null here.
        var lineSeries = e.HitTestResult?.Element as LineSeries;

        if (IsLinearFitSelectionModeEnabled) {
            // In fit mode, a hit on the fit line itself is ignored, and the nearest series within
            // the tolerance is used instead.
            if (lineSeries == FitLineSeries) {
                lineSeries = null;
            }

            lineSeries ??= PlotModel.GetSeriesFromPoint(e.Position, SeriesHitTestTolerance) as LineSeries;

            if (lineSeries is not null && lineSeries != FitLineSeries) {
                OnFitLineSeriesMouseDown(lineSeries, e);
            }
        }
        else {
            OnGraphMouseDown(lineSeries, e);
        }

        // The fit handler marks the event as handled, so the snap tracker appears only for clicks
        // that no handler consumed.
        if (!e.Handled) {
            PlotCommands.SnapTrack.Execute(view, controller, e);
        }
    }

    protected virtual void OnGraphMouseDown(LineSeries? series, OxyMouseDownEventArgs e) {
    }

    /// <summary>
    /// Picks the data point to use for the click. The hit-test index is fractional between points
    /// and is rounded, so 3.6 becomes point 4. Otherwise the click position is mapped into data
    /// space and matched by X; if that mapping throws, the hit item is used when it is a DataPoint.
    /// </summary>
    private void OnFitLineSeriesMouseDown(LineSeries series, OxyMouseDownEventArgs e) {
        e.Handled = true;
        DataPoint? candidate = null;

        if (e.HitTestResult is not null && e.HitTestResult.Element == series && e.HitTestResult.Index >= 0) {
            var idx = (int)(e.HitTestResult.Index + 0.5);
            if (idx >= 0 && idx < series.Points.Count) {
                candidate = series.Points[idx];
            }
        }

        if (candidate is null) {
            try {
                var screenPt = e.Position;
                var plotPt = series.InverseTransform(screenPt);
                candidate = FindNearestPointByX(series, plotPt.X);
            }
            catch {
                if (e.HitTestResult?.Element == series && e.HitTestResult.Item is DataPoint dp) {
                    candidate = dp;
                }
            }
        }

        if (candidate is null) {
            return;
        }

        // A first click, or a click on a different series, starts a new selection: the series is
        // thickened to at least 3 (1 becomes 3, 2 becomes 4), and the markers take its colour and
        // Y axis.
        if (!_isAwaitingSecondPoint || _fitTargetLineSeries is null || _fitTargetLineSeries != series) {
            ClearFitSelection();
            _fitTargetLineSeries = series;
            _previousTargetStrokeThickness = series.StrokeThickness;
            series.StrokeThickness = Math.Max(3, series.StrokeThickness * 2);
            FitSelectionPointsSeries.MarkerFill = series.Color;
            FitSelectionPointsSeries.YAxisKey = series.YAxisKey;
            FitSelectionPointsSeries.Points.Add(new ScatterPoint(candidate.Value.X, candidate.Value.Y));
            _isAwaitingSecondPoint = true;
            PlotModel.InvalidatePlot(false);
        } else if (_isAwaitingSecondPoint && _fitTargetLineSeries == series) {
            var plotPt2 = series.InverseTransform(e.Position);
            var second = FindNearestPointByX(series, plotPt2.X);

            if (second is null) {
                return;
            }

            FitSelectionPointsSeries.Points.Add(new ScatterPoint(second.Value.X, second.Value.Y));

            if (_previousTargetStrokeThickness.HasValue) {
                series.StrokeThickness = _previousTargetStrokeThickness.Value;
            }

            _isAwaitingSecondPoint = false;
            RecomputeLinearFit();
            PlotModel.InvalidatePlot(false);
        }
    }

    /// <summary>
    /// Fits only the points whose X lies between the two picks, in either order. Picks at x = 8 and
    /// x = 2 give the range [2, 8], so points at 2, 4, 6 and 8 are used; NaN values are excluded.
    /// With fewer than two points the line and the label are cleared.
    /// </summary>
    private void RecomputeLinearFit() {
        if (_fitTargetLineSeries is null || FitSelectionPointsSeries.Points.Count < 2) {
            return;
        }

        var firstSelectionX = FitSelectionPointsSeries.Points[0].X;
        var secondSelectionX = FitSelectionPointsSeries.Points[1].X;

        var start = Math.Min(firstSelectionX, secondSelectionX);
        var end = Math.Max(firstSelectionX, secondSelectionX);

        var fitTargetPoints = _fitTargetLineSeries.Points
            .Where(p => !double.IsNaN(p.Y) && p.X >= start && p.X <= end)
            .ToList();

        if (fitTargetPoints.Count < 2) {
            FitLineSeries.Points.Clear();
            _fitResultAnnotation.Text = string.Empty;
            return;
        }

        // Regression uses only y and x-values
        var fitArrayX = new double[fitTargetPoints.Count];
        var fitArrayY = new double[fitTargetPoints.Count];

        for (var i = 0; i < fitTargetPoints.Count; i++) {
            fitArrayX[i] = fitTargetPoints[i].X;
            fitArrayY[i] = fitTargetPoints[i].Y;
        }

        var regr = GalriNor.Types.Utilities.LinearRegression.Fit(fitArrayX, fitArrayY);

        // Associate fit line with vertical axis of target series
        FitLineSeries.YAxisKey = _fitTargetLineSeries.YAxisKey;

        FitLineSeries.Points.Clear();
        // The fit line is drawn just across the selected range, through the regression values at
        // its two ends.
        FitLineSeries.Points.Add(new DataPoint(start, GalriNor.Types.Utilities.LinearRegression.Eval(regr, start)));
        FitLineSeries.Points.Add(new DataPoint(end, GalriNor.Types.Utilities.LinearRegression.Eval(regr, end)));

        var midX = (start + end) / 2.0;
        var midY = GalriNor.Types.Utilities.LinearRegression.Eval(regr, midX);

        // c1 is written as the slope and c0 as the intercept with an explicit sign; c1 = 1.5 and
        // c0 = -0.25 give "y = 1.500x - 0.250".
        _fitResultAnnotation.Text =
            string.Format(CultureInfo.InvariantCulture, "y = {0:F3}x {1:+ 0.000;- 0.000}", regr.c1, regr.c0);

        _fitResultAnnotation.TextPosition = new DataPoint(midX, midY);
        _fitResultAnnotation.YAxisKey = _fitTargetLineSeries.YAxisKey;
    }

    /// <summary>
    /// Each new unit gets the next PositionTier, so the first axis sits at tier 0 next to the plot
    /// and the second at tier 1 beside it.
    /// </summary>
    private LinearAxis GetOrCreateYAxis(string unitName) {
        if (_yAxesByUnitName.TryGetValue(unitName, out var yAxis)) {
            return yAxis;
        }

        yAxis = new LinearAxis {
            Key = unitName,
            Title = "Y: " + unitName,
            Position = AxisPosition.Left,
            MajorGridlineStyle = LineStyle.None,
            MinorGridlineStyle = LineStyle.None,
            PositionTier = _yAxesByUnitName.Count,
        };

        OxyPlotHelper.ApplyPlotModelColors(yAxis, PlotModel);
        PlotModel.Axes.Add(yAxis);
        _yAxesByUnitName[unitName] = yAxis;
        return yAxis;
    }

    /// <summary>
    /// A null description list leaves the current list as it is. The new list starts with a
    /// timestamp entry, followed by one entry per description, indexed by its position. Y checks
    /// and the X selection carry over by (ProbeId, ValueType); a duplicate pair would make
    /// SingleOrDefault throw.
    /// </summary>
    private async Task RefreshAvailableSeriesAsync() {
        var probeDescriptions = await GetComputedValueDescriptionDtosAsync();

        if (probeDescriptions is null) {
            return;
        }

        (string? ProbeId, ComputedValueTypeDto ValueType)? previousXAxisValue = null;
        if (SelectedXAxisSeries is not null) {
            previousXAxisValue = (SelectedXAxisSeries.ProbeId, SelectedXAxisSeries.ValueType);
        }

        var previouslySelectedSeries = AvailableSeries
            .Where(s => s.IsCheckedForYAxis).Select(s => (s.ProbeId, s.ValueType)).ToHashSet();

        foreach (var series in AvailableSeries) {
            series.PropertyChanged -= OnAvailableSeriesItemPropertyChanged;
        }

        var valueViewModelList = new List<SelectableComputedValueViewModel> { SelectableComputedValueViewModel.CreateTimeStampEntry() };
        valueViewModelList.AddRange(
            probeDescriptions.Select((desc, index) => new SelectableComputedValueViewModel(desc, index))
        );

        // Checks are restored before the handler is attached, so restoring them does not trigger
        // rebuilds.
        foreach (var valueViewModel in valueViewModelList) {
            valueViewModel.IsCheckedForYAxis = previouslySelectedSeries.Contains((valueViewModel.ProbeId, valueViewModel.ValueType));
            valueViewModel.PropertyChanged += OnAvailableSeriesItemPropertyChanged;
        }

        AvailableSeries = valueViewModelList;

        _isRefreshInProgress = true;

        // Falls back to the first entry, the timestamp entry, when the previous X value no longer
        // exists.
        SelectedXAxisSeries = valueViewModelList.SingleOrDefault(s =>
            previousXAxisValue is { } value && s.ProbeId == value.ProbeId && s.ValueType == value.ValueType
        ) ?? valueViewModelList.FirstOrDefault();

        _isRefreshInProgress = false;
    }

    protected abstract Task<List<TComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync();

    private static string GetXAxisTitle(SelectableComputedValueViewModel? valueViewModel) {
        return valueViewModel is null
            ? "X"
            : "X: " + valueViewModel.DisplayName;
    }

    /// <summary>
    /// Removes all series, annotations and axes and resets the brushes shown in the list; the
    /// reused fit objects survive and BuildGraph adds them back.
    /// </summary>
    protected virtual void ClearPlot() {
        ClearFitSelection();

        PlotModel.Series.Clear();
        PlotModel.Annotations.Clear();
        PlotModel.Axes.Clear();
        _yAxesByUnitName.Clear();

        foreach (var series in AvailableSeries) {
            series.SeriesBrush = null;
        }
    }

    /// <summary>
    /// Keeps the series and axes but empties their points, then resets the axes so that any zoom or
    /// pan is discarded.
    /// </summary>
    private void ClearGraphData() {
        ClearFitSelection();

        foreach (var lineSeries in PlotModel.Series.OfType<LineSeries>()) {
            lineSeries.Points.Clear();
        }

        OnClearGraphData();
        PlotModel.ResetAllAxes();
    }

    private void OnAvailableSeriesItemPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args) {
        if (args.PropertyName != nameof(SelectableComputedValueViewModel.IsCheckedForYAxis)) {
            return;
        }

        NotifyTask.Create(RebuildGraphAndCommitChangesAsync).WithLogger(Log);
    }

    /// <summary>
    /// The handler is async void, so every exception is caught here. It is published as a UI error,
    /// logged and latched in _loopErrorOccurred. The deferral is held until processing ends.
    /// </summary>
    private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs) {
        if (!IsActivated || _loopErrorOccurred || !IsMeasurementRunning) {
            return;
        }

        using (eventArgs.GetDeferral()) {
            try {
                if (await ProcessDataAsync() && !IsSuspended) {
                    PlotModel.InvalidatePlot(true);
                }

            } catch (Exception ex) {
                EventNotifier.Publish(new UiUpdateErrorNotification(Strings.FailedToUpdateGraphValues + " " + ex.Message));
                Log.Error("Failed to update graph values.", ex);
                _loopErrorOccurred = true;
            }
        }
    }

    private async Task<bool> ProcessDataAsync() {
        if (SelectedXAxisSeries is null) {
            return false;
        }

        var cmd = new GetLastComputedValues(MethodId!, true);
        var dto = await Mediator.Send(cmd);

        // The running state is checked again after the await, since a notification may have
        // stopped the measurement meanwhile.
        if (dto is null || !IsMeasurementRunning) {
            return false;
        }

        return AddDataPointForMoment(dto, true);
    }

    /// <summary>
    /// Pairs the checked view models with the plot's line series by position, which holds because
    /// BuildGraph adds them in the same order. A count mismatch, such as during a rebuild, skips
    /// the moment. A missing Y value becomes NaN, a gap. At 101 points the oldest one is removed.
    /// </summary>
    protected bool AddDataPointForMoment(ComputedValuesDto dto, bool limitNumberOfPoints) {
        if (dto is null) {
            throw new ArgumentNullException(nameof(dto));
        }

        if (SelectedXAxisSeries is null) {
            // No series are selected
            return false;
        }

        if (GetValueAt(dto, SelectedXAxisSeries.Index) is not { } xSeriesValue) {
            // No value is associated with the selected series or it is out of range
            return false;
        }

        // The fit line series should not be considered
        var existingLineSeries = PlotModel.Series
            .OfType<LineSeries>()
            .Where(ls => ls != FitLineSeries)
            .ToList();

        var lineViewModels = AvailableSeries
            .Where(s => s.IsCheckedForYAxis)
            .ToList();

        if (lineViewModels.Count != existingLineSeries.Count) {
            // The number of processed line series is not correct
            return false;
        }

        for (var idx = 0; idx < lineViewModels.Count; idx++) {
            var valueViewModel = lineViewModels[idx];
            var newValue = GetValueAt(dto, valueViewModel.Index); // Y-Axis value
            var targetLineSeries = existingLineSeries[idx];

            targetLineSeries.Points.Add(new DataPoint(xSeriesValue, newValue ?? double.NaN));

            if (limitNumberOfPoints && targetLineSeries.Points.Count > MaxGraphPointCountInRunTime) {
                targetLineSeries.Points.RemoveRange(0, targetLineSeries.Points.Count - MaxGraphPointCountInRunTime);
            }
        }

        // All the values are successfully set
        return true;
    }

    /// <summary>
    /// Index -1 selects the timestamp; an index inside Values gives that value, possibly null; any
    /// other index gives null. For example, with three values, index 3 returns null.
    /// </summary>
    private static double? GetValueAt(ComputedValuesDto dto, int index) {
        return index switch {
            -1 =>
                // TimeStamp
                dto.TimeStampSeconds,
            >= 0 and var _ when index < dto.Values.Count =>
                // computed value
                dto.Values[index]?.Value,
            _ =>
                // index out of range
                null
        };
    }

    private void OnMeasurementNotification(MeasurementNotification ntx) {
        // Synchronous subscription entry point; failures of the async part are logged.
        OnMeasurementNotificationAsyncInternal(ntx).WithLogger(Log);
    }

    /// <summary>
    /// Starting clears the old data and leaves fit mode; the stopped hook runs before
    /// IsMeasurementStopped is updated; Started re-enables the tick loop after an error.
    /// </summary>
    private async Task OnMeasurementNotificationAsyncInternal(MeasurementNotification ntx) {
        IsMeasurementRunning = ntx.IsRunning;
        IsLinearFitSelectionModeAvailable = ntx.IsStopped;

        if (ntx.Status == MeasurementStatusType.Starting) {
            ClearGraphData();
            IsLinearFitSelectionModeEnabled = false;
        }

        if (ntx.IsStopped) {
            await OnMeasurementStopped();
        }

        IsMeasurementStopped = ntx.IsStopped;

        if (IsActivated && ntx.Status == MeasurementStatusType.Started) {
            _loopErrorOccurred = false;
        }
    }

    /// <summary>
    /// Any update of measured values rebuilds the list and the graph and saves the configuration.
    /// </summary>
    private void OnMeasuredValuesUpdatedNotification(MeasuredValuesUpdatedNotification ntx) {
        RefreshAvailableSeriesAndRebuildGraphAsync().WithLogger(Log);
    }

    private async Task RefreshAvailableSeriesAndRebuildGraphAsync() {
        await RefreshAvailableSeriesAsync();
        await RebuildGraphAndCommitChangesAsync();
    }

    /// <summary>
    /// ClearPlot must come first because BuildGraph throws on a plot that still has series; the
    /// configuration is saved last.
    /// </summary>
    private async Task RebuildGraphAndCommitChangesAsync() {
        ClearPlot();
        BuildGraph();
        await OnMeasuredValuesUpdatedAsync();
        await CommitChangesAsync();
    }

    /// <summary>
    /// Saves the X selection and each checked Y value, identified by (ProbeId, ValueType).
    /// </summary>
    private async Task CommitChangesAsync() {
        if (MethodId is null) {
            throw new InvalidOperationException("Method must be open.");
        }

        var xAxisValue = SelectedXAxisSeries is null
            ? null
            : new ValueConfigDto {
                ProbeId = SelectedXAxisSeries.ProbeId,
                ComputedValueType = SelectedXAxisSeries.ValueType,
            };

        var yAxisValues = AvailableSeries
            .Where(s => s.IsCheckedForYAxis)
            .Select(s => new ValueConfigDto { ProbeId = s.ProbeId, ComputedValueType = s.ValueType })
            .ToList();

        var adjustableGraphConfig = new AdjustableGraphConfigDto(xAxisValue, yAxisValues);
        var cmd = new SetAdjustableGraphConfig(adjustableGraphConfig, MethodId);
        await Mediator.Send(cmd);
    }

    /// <summary>
    /// A null X value keeps the current selection. All Y checks are cleared and then set for each
    /// matching entry; unmatched entries are ignored.
    /// </summary>
    private void UpdateSelectionFromConfig(AdjustableGraphConfigDto config) {
        var xValue = config.XAxisValue;

        if (xValue is not null) {
            SelectedXAxisSeries = AvailableSeries.SingleOrDefault(s =>
                s.ProbeId == xValue.ProbeId && s.ValueType == xValue.ComputedValueType);
        }

        foreach (var series in AvailableSeries) {
            series.IsCheckedForYAxis = false;
        }

        foreach (var yValue in config.YAxisValues) {
            var target = AvailableSeries.SingleOrDefault(s =>
                s.ProbeId == yValue.ProbeId && s.ValueType == yValue.ComputedValueType);

            if (target is not null) {
                target.IsCheckedForYAxis = true;
            }
        }
    }

    /// <summary>
    /// Hides the fit markers and the line when the target series is hidden, and turns the label
    /// transparent rather than removing it.
    /// </summary>
    protected virtual void PlotModelOnUpdating(object? sender, EventArgs e) {
        if (_fitTargetLineSeries is null) {
            return;
        }

        FitSelectionPointsSeries.IsVisible = _fitTargetLineSeries.IsVisible;
        FitLineSeries.IsVisible = _fitTargetLineSeries.IsVisible;
        _fitResultAnnotation.TextColor = _fitTargetLineSeries.IsVisible ? PlotModel.TextColor : OxyColors.Transparent;
    }

    protected void NotifyPropertyChanged([CallerMemberName] string? propertyName = null) {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
