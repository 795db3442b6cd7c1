/*
 * Plots computed values over recorded images and marks the point at the data seeker's current
 * index. Each added line series gets a companion scatter series on the same axis. Highlighting
 * pairs line and scatter series by position in PlotModel.Series, skipping the fit series, so their
 * order must match. When a measurement stops, the plot is rebuilt from all computed values and the
 * highlight resets to index 0. Seeker moves redraw the highlight only once the measurement is
 * stopped and the panel is activated. Clicking a series publishes the clicked point's index.
 */
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Graph.Notifications;
using MideNia.Common.Graph.ViewModels;
using MediatR;
using OxyPlot;
using OxyPlot.Series;
using Prism.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace MideNia.PostProcess.ViewModels
{
    public class PostProcessAdjustableGraphPanelViewModel : AdjustableGraphPanelViewModelBase<ComputedValueDescriptionDto>, 
        IPostProcessAdjustableGraphPanelViewModel
    {
        /// <summary>
        /// The highlighted point index; updated on every seeker change, even when no highlight is
        /// drawn.
        /// </summary>
        private int _currentIndex = 0;

        public PostProcessAdjustableGraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer,
            IApplicationCommands applicationCommands) 
            : base(mediator, uiTimer)
        {
            if (applicationCommands is null) throw new ArgumentNullException(nameof(applicationCommands));
            var dataSeekerChangedCommand = new DelegateCommand<DataSeekerCurrentValue>(OnDataSeekerChanged);
            applicationCommands.DataSeekerChangedCommand.RegisterCommand(dataSeekerChangedCommand);
        }

        #region Base class overrides
        
        protected override async Task<List<ComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync()
        {
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            return await Mediator.Send(new GetComputedValuesDescription(MethodId));
        }

        protected override void OnLineSeriesAdded(LineSeries lineSeries)
        {
            base.OnLineSeriesAdded(lineSeries);

            // Each line series gets a scatter series with the same color and visibility and square
            // markers. It is added right after the base call, so scatter series follow their line
            // series in order.
            var scatterSeries = OxyPlotHelper.CreateScatterSeries(lineSeries.Color, lineSeries.IsVisible, MarkerType.Square);
            scatterSeries.YAxisKey = lineSeries.YAxisKey;
            PlotModel.Series.Add(scatterSeries);
        }

        protected override void OnClearGraphData()
        {
            // The companion scatter series are kept but emptied here; ClearPlot removes them
            // instead.
            base.OnClearGraphData();

            // Clear data in highlighted scatter series.
            var scatterSeriesList = PlotModel.Series.OfType<ScatterSeries>()
                .Where(s => s != FitSelectionPointsSeries);
            foreach (var scatterSeries in scatterSeriesList)
            {
                scatterSeries.Points.Clear();
            }
        }

        protected override void ClearPlot()
        {
            // Remove highlighted series.
            var scatterSeriesList = PlotModel.Series.OfType<ScatterSeries>()
                .Where(s => s != FitSelectionPointsSeries)
                .ToList();
            foreach (var scatterSeries in scatterSeriesList)
            {
                PlotModel.Series.Remove(scatterSeries);
            }

            base.ClearPlot();
        }

        /// <summary>
        /// Shows recorded data, if any.
        /// </summary>
        private async Task ShowRecordedDataIfAnyAsync()
        {
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            var allValues = await this.Mediator
                .Send(new GetAllComputedValues(MethodId));
            // All moments are added before one InvalidatePlot, so the plot redraws once rather
            // than per point.
            foreach (var valuesForMoment in allValues)
            {
                AddDataPointForMoment(valuesForMoment, false);
            }

            PlotModel.InvalidatePlot(updateData: true);
        }

        protected override async Task OnMeasuredValuesUpdatedAsync()
        {
            // Recorded data is reloaded only after a stop, and the highlight is then reapplied at
            // the stored index.
            if (IsMeasurementStopped)
            {
                await ShowRecordedDataIfAnyAsync();
                HighlightPointsAtIndex(_currentIndex);
            }

            await base.OnMeasuredValuesUpdatedAsync();
        }

        protected override async Task OnMeasurementStopped()
        {
            // The plot is rebuilt from scratch: BuildGraph recreates the series, triggering
            // OnLineSeriesAdded, and then the recorded data is loaded.
            ClearPlot();
            BuildGraph();
            await ShowRecordedDataIfAnyAsync();
            if (MethodId is null) throw new InvalidOperationException("Method must be open.");
            // A stop resets the highlight to the first point, whatever the seeker last reported.
            _currentIndex = 0;
            HighlightPointsAtIndex(_currentIndex);
        }
        #endregion Base class overrides

        #region DataSeeker
        private void OnDataSeekerChanged(DataSeekerCurrentValue currentValue)
        {
            _currentIndex = currentValue.LocalIndex;
            if (IsMeasurementStopped && IsActivated)
            {
                HighlightPointsAtIndex(_currentIndex);
            }
        }

        private void HighlightPointsAtIndex(int index)
        {
            // Clearing first leaves at most one highlighted point per scatter series.
            ClearHighlightedPoints();

            var lineSeriesList = PlotModel.Series.OfType<LineSeries>()
                .Where(s => s != FitLineSeries)
                .ToList();
            var scatterSeriesList = PlotModel.Series.OfType<ScatterSeries>()
                .Where(s => s != FitSelectionPointsSeries)
                .ToList();

            // With no data, the plot is still invalidated so the cleared highlight disappears.
            if (lineSeriesList.Count == 0 || lineSeriesList.First().Points.Count == 0)
            {
                PlotModel.InvalidatePlot(true);
                return;
            }
            
            for (int i = 0; i < lineSeriesList.Count; i++)
            {
                // A series too short for the index is skipped. For example, index 5 on a 3-point
                // series highlights nothing there. scatterSeriesList[i] is assumed to be the
                // companion of lineSeriesList[i].
                if (index < 0 || index >= lineSeriesList[i].Points.Count)
                    continue;

                var dataPoint = lineSeriesList[i].Points[index];
                var scatterPoint = new ScatterPoint(dataPoint.X, dataPoint.Y);

                scatterSeriesList[i].Points.Add(scatterPoint);
            }

            PlotModel.InvalidatePlot(true);
        }

        private void ClearHighlightedPoints()
        {
            var scatterSeriesList = PlotModel.Series.OfType<ScatterSeries>()
                .Where(s => s != FitSelectionPointsSeries);

            foreach (var series in scatterSeriesList)
            {
                series.Points.Clear();
            }
        }

        #endregion DataSeeker

        protected override void OnGraphMouseDown(LineSeries series, OxyMouseDownEventArgs e)
        {
            if (series is null)
                return;

            // HitTestResult.Index can be fractional. Adding 0.5 and truncating rounds it to the
            // nearest point, so 2.6 gives 3 and 2.4 gives 2.
            var notification = new GraphPointSelectedNotification((int)(e.HitTestResult.Index + 0.5));
            EventNotifier.Publish(notification);
        }

        protected override void PlotModelOnUpdating(object sender, EventArgs e)
        {
            base.PlotModelOnUpdating(sender, e);

            var lineSeriesEnumerable = PlotModel.Series.OfType<LineSeries>()
                .Where(s => s != FitLineSeries);
            var scatterSeriesEnumerable = PlotModel.Series.OfType<ScatterSeries>()
                .Where(s => s != FitSelectionPointsSeries);

            // Zip pairs series by position and stops at the shorter sequence.
            var zipped = lineSeriesEnumerable.Zip(scatterSeriesEnumerable, (ls, ss) => (ls, ss));
            // Set visibility of highlighted scatter series.
            foreach (var (lineSeries, scatterSeries) in zipped)
            {
                // Companion markers follow their line's visibility on every plot update.
                scatterSeries.IsVisible = lineSeries.IsVisible;
            }
        }
        #region IPostProcessAdjustableGraphPanelViewModel

        /// <summary>
        /// Explicit implementation exposes the base IsSuspended through the interface.
        /// </summary>
        bool IPostProcessAdjustableGraphPanelViewModel.IsSuspended
        {
            get => IsSuspended;
            set => IsSuspended = value;
        }
        #endregion
    }
}
