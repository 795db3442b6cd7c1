/*
 * Drives an OxyPlot line chart of the open method's computed values during a measurement.
 * InitializeGraph builds the legend and axes. OnActivateAsync reads general settings and creates
 * one line series per description from the subclass, then subscribes to measurement and value-set
 * notifications. On each UI timer tick, while activated, running and error-free, it fetches the
 * latest values through the mediator and appends one point per series at the value's timestamp. It
 * then trims each series to the newest 100 points. Value i of each DTO goes to series i, so series
 * order must match description order; deactivation unsubscribes and removes all series.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Infrastructure;
using Privenex.Infrastructure.Notifications;
using MideNia.Common.Controls.ViewModel;
using MideNia.Common.Graph.Views;
using MideNia.Common.Measurement.ViewModels;
using MideNia.Common.Options;
using MideNia.Common.Resources;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Nito.AsyncEx;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Legends;
using OxyPlot.Series;
using OxyPlot.Wpf;
using Utils.Logger;
using Application = System.Windows.Application;

namespace MideNia.Common.Graph.ViewModels
{
	public abstract class GraphPanelViewModelBase<TComputedValueDescriptionDto> : IDataGraphViewModel, IMethodSpecificViewModel, IActivatableViewModel, INotifyPropertyChanged
		where TComputedValueDescriptionDto : class, IComputedValuesDescriptionDto
	{
		private static readonly ILogger Log = LogManager.GetLogger(typeof(GraphPanelViewModelBase<TComputedValueDescriptionDto>));

		public PlotModel PlotModel { get; } = new PlotModel();
		public PlotController PlotController { get; } = new PlotController();

		private IDataGraphView? _graphView;

		/// <summary>
		/// Per-series cap applied when limitNumberOfPoints is true; the oldest points are removed
		/// first.
		/// </summary>
		const int MaxGraphPointCountInRunTime = 100;
		/// <summary>
		/// Set when a tick fails; later ticks then do nothing until OnActivateAsync or a Started
		/// notification while activated clears it.
		/// </summary>
		private bool _loopErrorOccurred;
		/// <summary>
		/// Fixed once per activation: true only when the subclass supports batches and the general
		/// setting enables them.
		/// </summary>
		private bool _useBatchUpdates;

		private string? _methodId;
		private bool   _is3D;
		private bool   _isActivated;
		private bool   _isMeasurementRunning;
		private bool   _isMeasurementStopped;

		/// <summary>
		/// Read only when SetGraphDefaults builds the axes; later changes raise PropertyChanged,
		/// but the axes built there keep the titles they were given.
		/// </summary>
		private string _xAxisTitle = $"X: {Strings.Time} [s]";
		private string _yAxisTitle = $"Y: {Strings.Value}";

		/// <summary>
		/// Null means no series are added; the order of the list fixes the series order and so the
		/// value-to-series mapping.
		/// </summary>
		protected abstract Task<System.Collections.Generic.List<TComputedValueDescriptionDto>?> GetComputedValueDescriptionDtosAsync();

		protected GraphPanelViewModelBase(IMediator mediator, IUiUpdateTimer uiTimer)
		{
			Mediator        = mediator ?? throw new ArgumentNullException(nameof(mediator));
			// Weak subscription, so the timer does not keep this view model alive; every tick
			// arrives, and UiTimerOnTick filters it.
			WeakEventManager<IUiUpdateTimer, UiUpdateTimerEventArgs>.AddHandler(uiTimer, nameof(IUiUpdateTimer.Tick), UiTimerOnTick);
		}

		protected IMediator Mediator { get; }

		public event PropertyChangedEventHandler? PropertyChanged;

		public string? MethodId
		{
			get => _methodId;
			set
			{
				if (String.Equals(_methodId, value, StringComparison.Ordinal))
				{
					return;
				}

				_methodId = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(MethodId)));
			}
		}

		public bool Is3D
		{
			get => _is3D;
			set
			{
				if (_is3D == value)
				{
					return;
				}

				_is3D = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(Is3D)));
			}
		}

		public bool IsActivated
		{
			get => _isActivated;
			set
			{
				if (_isActivated == value)
				{
					return;
				}

				_isActivated = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsActivated)));
			}
		}

		protected bool IsMeasurementRunning
		{
			get => _isMeasurementRunning;
			private set
			{
				if (_isMeasurementRunning == value)
				{
					return;
				}

				_isMeasurementRunning = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsMeasurementRunning)));
			}
		}

		protected bool IsMeasurementStopped
		{
			get => _isMeasurementStopped;
			private set
			{
				if (_isMeasurementStopped == value)
				{
					return;
				}

				_isMeasurementStopped = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsMeasurementStopped)));
			}
		}
		
		protected virtual bool SupportsBatchUpdates => false;

		protected string XAxisTitle
		{
			get => _xAxisTitle;
			set
			{
				if (string.Equals(_xAxisTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_xAxisTitle = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(XAxisTitle)));
			}
		}

		protected string YAxisTitle
		{
			get => _yAxisTitle;
			set
			{
				if (string.Equals(_yAxisTitle, value, StringComparison.Ordinal))
				{
					return;
				}

				_yAxisTitle = value;
				RaisePropertyChanged(new PropertyChangedEventArgs(nameof(YAxisTitle)));
			}
		}

		public void InitializeGraph(IDataGraphView graphView)
		{
			// Call this once, since each call adds another legend and two more axes to PlotModel.
			_graphView          = graphView ?? throw new ArgumentNullException(nameof(graphView));
			SetGraphDefaults();
		}

		protected virtual void SetGraphDefaults()
		{
			// OxyThickness takes left, top, right, bottom, giving 15 units of space at the top and
			// right only.
			PlotModel.Padding = new OxyThickness(0, 15, 15, 0);

			var legend = new Legend
			{
				LegendPlacement   = LegendPlacement.Outside,
				LegendPosition    = LegendPosition.TopLeft,
				LegendOrientation = LegendOrientation.Horizontal
			};
			PlotModel.Legends.Add(legend);

			var xAxis = new LinearAxis
			{
				Title              = XAxisTitle,
				Position           = AxisPosition.Bottom,
				MajorGridlineStyle = LineStyle.Automatic,
				MinorGridlineStyle = LineStyle.Automatic
			};

			var yAxis = new LinearAxis
			{
				Title              = YAxisTitle,
				Position           = AxisPosition.Left,
				MajorGridlineStyle = LineStyle.Automatic,
				MinorGridlineStyle = LineStyle.Automatic
			};

			PlotModel.Axes.Add(xAxis);
			PlotModel.Axes.Add(yAxis);

			OxyPlotHelper.SetDefaultColors(PlotModel);
		}

		public async Task OnActivateAsync()
		{
			// Precondition: MethodId is set, because both status queries and the value requests
			// use it.
			if (MethodId == null)
			{
				throw new InvalidOperationException("Method must be open.");
			}

			try
			{
				var generalSettingsDto      = await Mediator.Send(new GetGeneralSettings(), CancellationToken.None);
				var skiaSharpCultureSpecificFontFamily = generalSettingsDto.SkiaSharpCultureSpecificFontFamily;
				if (skiaSharpCultureSpecificFontFamily != null)
				{
					PlotModel.DefaultFont = skiaSharpCultureSpecificFontFamily;
				}

				// The choice between single and batch fetching is made here, so a setting change
				// takes effect on the next activation.
				_useBatchUpdates = SupportsBatchUpdates && generalSettingsDto.BatchUpdatesInSeriesGraph;

				// Throws if series already exist, so OnDeactivateAsync must have removed them
				// before the panel is activated again.
				await SetReferenceGraphSeriesAsync();

				var measurementStatus = await Mediator.Send(new GetMeasurementStatus(MethodId), CancellationToken.None);
				//           The measurement may be finished BEFORE we subscribe to measurement
				//           notifications in this method, so we check here the measurement status.
				if (measurementStatus.IsStopped)
				{
					await OnMeasurementStopped();
				}
			}
			finally
			{
				// Runs even if the try part throws; the exception still propagates, but the panel
				// is subscribed and its flags are set. Measurement notifications are subscribed
				// before the status is read again, so a change after this point is not missed.
				// Running and stopped flags come from that fresh status, the tick error is
				// cleared, and the value-set subscription comes last.
				EventNotifier.SubscribeUi<MeasurementNotification>(OnMeasurementNotification);
				var measurementStatus = await Mediator.Send(new GetMeasurementStatus(MethodId), CancellationToken.None);
				IsMeasurementStopped = measurementStatus.IsStopped;
				IsMeasurementRunning = measurementStatus.IsRunning;
				_loopErrorOccurred = false;
				EventNotifier.SubscribeUi<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedNotification);
			}
		}

		/// <summary>
		/// Undoes activation: unsubscribes both notifications, empties the points, then drops the
		/// series so the next SetReferenceGraphSeriesAsync finds an empty collection.
		/// </summary>
		public Task OnDeactivateAsync()
		{
			EventNotifier.Unsubscribe<MeasurementNotification>(OnMeasurementNotification);
			EventNotifier.Unsubscribe<MeasuredValuesUpdatedNotification>(OnMeasuredValuesUpdatedNotification);
			ClearGraphData();
			RemoveAllSeries();
			return Task.CompletedTask;
		}

		private async Task SetReferenceGraphSeriesAsync()
		{
			if (PlotModel.Series.Count != 0)
			{
				throw new InvalidOperationException($"Series collection must be empty, but has {PlotModel.Series.Count} item(s).");
			}

			var computedValueDescriptionDtos = await GetComputedValueDescriptionDtosAsync();
			if (computedValueDescriptionDtos == null)
			{
				return;
			}

			// Colors are assigned by position, so the first series gets palette entry 0, the
			// second entry 1, and so on.
			var colorCounter = 0;
			foreach (var manipulatedValueDescriptionDto in computedValueDescriptionDtos)
			{
				var measurementValue = manipulatedValueDescriptionDto.ValueType.ToComputedQuantityItem(manipulatedValueDescriptionDto.UnitName);
				var item = new ProbeComputedQuantityItem(manipulatedValueDescriptionDto.ProbeId, measurementValue);
				item.CustomDescription = manipulatedValueDescriptionDto.CustomDescription;
				var seriesColor        = Colors.GetGraphSeriesColor(colorCounter++);
				var lineSeries         = OxyPlotHelper.CreateLineSeries(item.DescriptionProbeValueUnit, seriesColor.ToOxyColor());
				PlotModel.Series.Add(lineSeries);

				// Called once per series, in the same order the series are added.
				OnLineSeriesAdded(lineSeries);
			}

			// Passing true makes OxyPlot update its data as well as redraw.
			PlotModel.InvalidatePlot(true);
		}

		protected virtual Task OnMeasurementStarting()
		{
			// Points from the previous measurement are removed so the new run starts with empty
			// series.
			ClearGraphData();
			return Task.CompletedTask;
		}

		protected virtual Task OnMeasurementStopped()
		{
			return Task.CompletedTask;
		}

		protected virtual void OnLineSeriesAdded(LineSeries lineSeries)
		{
		}

		/// <summary>
		/// This method must not clear the plot model's graph data, as it is cleared elsewhere.
		/// </summary>
		protected virtual void OnClearGraphData()
		{
		}

		protected virtual Task OnMeasuredValuesUpdatedAsync()
		{
			return Task.CompletedTask;
		}

		/// <summary>
		/// Keeps every series but empties its points, lets subclasses clear their own data, then
		/// resets axis zoom and pan so the axes fit the new data.
		/// </summary>
		protected void ClearGraphData()
		{
			foreach (var lineSeries in PlotModel.Series.OfType<LineSeries>())
			{
				lineSeries.Points.Clear();
			}

			OnClearGraphData();
			PlotModel.ResetAllAxes();
		}

		/// <summary>
		/// This is an async void event handler, so every exception from processing is caught here
		/// and never escapes. Ticks are ignored unless the panel is activated, the measurement is
		/// running and no earlier tick failed.
		/// </summary>
		private async void UiTimerOnTick(object? sender, UiUpdateTimerEventArgs eventArgs)
		{
			if (!IsActivated || _loopErrorOccurred || !IsMeasurementRunning)
			{
				return;
			}

			// The deferral is held across the awaited work and released when the using block ends,
			// even after an exception.
			using (eventArgs.GetDeferral())
			{
				try
				{
					// The plot is redrawn only when new points were added.
					if (await ProcessDataAsync())
					{
						PlotModel.InvalidatePlot(true);
					}
				}
				catch (Exception exception)
				{
					EventNotifier.Publish(new UiUpdateErrorNotification($"{Strings.FailedToUpdateGraphValues} {exception.Message}"));
					Log.Error("Failed to update graph values.", exception);
					// Stops further processing until reactivation or a Started notification while
					// activated, rather than reporting the same failure on every tick.
					_loopErrorOccurred = true;
				}
			}
		}

		/// <summary>
		/// Returns true only when points were added, which is what tells the tick handler to
		/// redraw.
		/// </summary>
		protected virtual async Task<bool> ProcessDataAsync()
		{
			if (_useBatchUpdates)
			{
				return await ProcessDataBatchAsync();
			}

			// The source hands out each value only once, so each value is plotted only once.
			var request = new GetLastComputedValues(MethodId, true);
			var dto = await Mediator.Send(request);
			//26-Nov-20: If the measurement stop command is sent just after the test of isMeasurementRunning,
			//           the "dto" may be null and the measurement test cannot continue.
			if (dto == null || !IsMeasurementRunning)
			{
				return false;
			}

			AddDataForSingleTimeMoment(dto, limitNumberOfPoints: true);

			return true;
		}

		private async Task<bool> ProcessDataBatchAsync()
		{
			// Unlike the single-value path, this path rejects a null MethodId before building the
			// request.
			if (MethodId == null)
			{
				throw new InvalidOperationException("Logic error - method ID is not set.");
			}

			var request = new GetLastComputedValuesBatch(MethodId, true);
			var dtos = await Mediator.Send(request);
			if (dtos == null || !IsMeasurementRunning)
			{
				return false;
			}

			AddDataForTimeMoments(dtos, limitNumberOfPoints: true);

			return true;
		}

		protected void AddDataForSingleTimeMoment(ComputedValuesDto dto, bool limitNumberOfPoints)
		{
			if (dto == null)
			{
				throw new ArgumentNullException(nameof(dto));
			}

			// The series list is taken once per call so that every value maps to the same indices.
			var lineSeriesList = PlotModel.Series.OfType<LineSeries>().ToList();

			AddDataForSingleTimeMoment(dto, lineSeriesList);
			if (limitNumberOfPoints)
			{
				LimitNumberOfPoints(lineSeriesList);
			}
		}

		/// <summary>
		/// All time moments are added before one trim. For example, 30 DTOs added to a series
		/// holding 90 points give 120 points, which are then cut to the newest 100.
		/// </summary>
		protected void AddDataForTimeMoments(System.Collections.Generic.IReadOnlyCollection<ComputedValuesDto> dtos, bool limitNumberOfPoints)
		{
			if (dtos == null)
			{
				throw new ArgumentNullException(nameof(dtos));
			}

			var lineSeriesList = PlotModel.Series.OfType<LineSeries>().ToList();

			foreach (var computedValuesDto in dtos)
			{
				AddDataForSingleTimeMoment(computedValuesDto, lineSeriesList);
			}
			if (limitNumberOfPoints)
			{
				LimitNumberOfPoints(lineSeriesList);
			}
		}

		private static void AddDataForSingleTimeMoment(ComputedValuesDto dto, System.Collections.Generic.IReadOnlyList<LineSeries> lineSeriesList)
		{
			// Each DTO must carry exactly one value per series. A mismatch, for example after the
			// value set changes, throws; the tick handler catches it and sets the error flag.
			if (dto.Values.Count != lineSeriesList.Count)
			{
				throw new InvalidOperationException($"Expected exactly {lineSeriesList.Count} items(s), got {dto.Values.Count}.");
			}

			for (var i = 0; i < dto.Values.Count; i++)
			{
				var points = lineSeriesList[i].Points;
				var x = dto.TimeStampSeconds;
				// A missing value still adds a point, with NaN as its value, so that value index i
				// always stays with series i.
				var y = dto.Values[i]?.Value ?? double.NaN;
				points.Add(new DataPoint(x, y));
			}
		}

		private static void LimitNumberOfPoints(System.Collections.Generic.IReadOnlyList<LineSeries> lineSeriesList)
		{
			foreach (var lineSeries in lineSeriesList)
			{
				if (lineSeries.Points.Count > MaxGraphPointCountInRunTime)
				{
					// For example, 130 points exceed the cap by 30, so the first 30, which are the
					// oldest, are removed.
					lineSeries.Points.RemoveRange(0, lineSeries.Points.Count - MaxGraphPointCountInRunTime);
				}
			}
		}

		/// <summary>
		/// The handler returns at once; the task is handed to WithLogger instead of being awaited.
		/// </summary>
		private void OnMeasurementNotification(MeasurementNotification ntx) =>
			OnMeasurementNotificationAsyncInternal(ntx).WithLogger(Log);

		private async Task OnMeasurementNotificationAsyncInternal(MeasurementNotification ntx)
		{
			// Order matters: the running flag is set first, so ticks stop as soon as a run ends.
			// On Starting the old points are cleared. The stop hook runs before
			// IsMeasurementStopped changes, and the tick error is cleared only on Started while
			// activated.
			IsMeasurementRunning = ntx.IsRunning;
			if (ntx.Status == MeasurementStatusType.Starting)
			{
				await OnMeasurementStarting();
			}

			if (ntx.IsStopped)
			{
				await OnMeasurementStopped();
			}

			IsMeasurementStopped = ntx.IsStopped;

			if (IsActivated && ntx.Status == MeasurementStatusType.Started)
			{
				_loopErrorOccurred = false;
			}
		}

		private void OnMeasuredValuesUpdatedNotification(MeasuredValuesUpdatedNotification ntx) =>
			OnMeasuredValuesUpdatedNotificationAsync().WithLogger(Log);

		/// <summary>
		/// The value set changed, so the series are rebuilt. Removing them first is required,
		/// because SetReferenceGraphSeriesAsync throws if any series remain.
		/// </summary>
		private async Task OnMeasuredValuesUpdatedNotificationAsync()
		{
			RemoveAllSeries();
			await SetReferenceGraphSeriesAsync();
			await OnMeasuredValuesUpdatedAsync();
		}

		protected virtual void RemoveAllSeries()
		{
			PlotModel.Series.Clear();
		}

		protected void RaisePropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			PropertyChanged?.Invoke(this, eventArgs);
		}
	}
}
