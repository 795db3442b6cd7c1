/*
 * Plots post-processed computed values for the open method, which it fetches through the mediator
 * when measured values update or a measurement stops, and marks the sample at the current
 * data-seeker index. Each added line series gets its own scatter series, which holds only the
 * highlight marker. Highlighting and visibility syncing pair the nth line series with the nth
 * scatter series. The seeker command stores the index that later highlights reuse. Clicking a line
 * publishes the nearest point index as a notification.
 */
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
    public class GraphPanelViewModel : GraphPanelViewModelBase<ComputedValueDescriptionDto>, IGraphPanelViewModel
    {
        /// <summary>
        /// Current index of the data
        /// </summary>
        private int _currentIndex;

        public GraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer, IApplicationCommands applicationCommands) : base(mediator, uiTimer)
        {
            if (applicationCommands is null)
            {
                throw new ArgumentNullException(nameof(applicationCommands));
            }

            //Listen to data seeker changed
            var dataSeekerChangedCommand = new DelegateCommand<DataSeekerCurrentValue>(OnDataSeekerChanged);
            // The composite command invokes the handler on every seeker change, so the stored
            // index stays current even while highlighting is suppressed.
            applicationCommands.DataSeekerChangedCommand.RegisterCommand(dataSeekerChangedCommand);
        }

        protected override bool SupportsBatchUpdates => true;

        protected override async Task<List<ComputedValueDescriptionDto>> GetComputedValueDescriptionDtosAsync()
        {
            // A null method id fails here rather than sending a query without a method.
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            return await Mediator.Send(new GetComputedValuesDescription(MethodId));
        }

        protected override void SetGraphDefaults()
        {
            base.SetGraphDefaults();

            // Before each redraw, this handler copies line visibility onto the paired scatter
            // series, so hiding a line also hides its highlight marker.
            PlotModel.Updating += PlotModelOnUpdating;
        }

        protected override void RemoveAllSeries()
        {
            // Handlers are detached before the base removes the series, so removed series no
            // longer publish click notifications.
            foreach (var series in PlotModel.Series)
            {
                if (series is LineSeries lineSeries)
                {
                    lineSeries.MouseDown -= LineSeriesOnMouseDown;
                }
            }

            base.RemoveAllSeries();
        }

        /// <summary>
        /// Loads computed values and fills the graph if any
        /// </summary>
        private async Task ShowRecordedDataIfAnyAsync()
        {
            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // The reloaded values are passed with false to AddDataForTimeMoments, and the plot is
            // then redrawn.
            var computedValues = await Mediator.Send(new GetAllComputedValues(MethodId));

            //Add those data to the graph
            AddDataForTimeMoments(computedValues, false);

            //Update graph
            PlotModel.InvalidatePlot(true);
        }

        protected override async Task OnMeasuredValuesUpdatedAsync()
        {
            await base.OnMeasuredValuesUpdatedAsync();

            // The reload rebuilds the plotted points, so the highlight is reapplied afterwards
            // using the index kept from the last seeker change.
            await ShowRecordedDataIfAnyAsync();

            //Update highlighted points
            HighlightPointsAtIndex(_currentIndex);
        }

        protected override async Task OnMeasurementStopped()
        {
            //Clear plot data
            ClearGraphData();

            //Load data if any
            await ShowRecordedDataIfAnyAsync();

            if (MethodId == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

            //Highlight first point
            _currentIndex = 0;
            // After a stop, the first sample is marked whatever the seeker last reported.
            HighlightPointsAtIndex(_currentIndex);
        }

        protected override void OnLineSeriesAdded(LineSeries lineSeries)
        {
            base.OnLineSeriesAdded(lineSeries);

            lineSeries.MouseDown += LineSeriesOnMouseDown;

            //Add new Scatter series
            var scatterSeries = OxyPlotHelper.CreateScatterSeries(lineSeries.Color, lineSeries.IsVisible, MarkerType.Square);

            // The scatter series is appended right after its line series. For a series order of
            // L0, S0, L1, S1, the OfType lists become [L0, L1] and [S0, S1], which lines up the
            // pairs by position.
            PlotModel.Series.Add(scatterSeries);
        }
        
        protected override void OnClearGraphData()
        {
            base.OnClearGraphData();

            //Clear scatter series
            foreach (var scatterSeries in PlotModel.Series.OfType<ScatterSeries>())
            {
                // Emptying the scatter series also removes the current highlight markers along
                // with the plotted data.
                scatterSeries.Points.Clear();
            }
        }

        private void OnDataSeekerChanged(DataSeekerCurrentValue currentValue)
        {
            _currentIndex = currentValue.LocalIndex;

            // While a measurement runs, or the panel is inactive, only the index is stored. The
            // highlight is applied on the next values update.
            if (IsMeasurementStopped && IsActivated)
            {
                //Highlight corresponding point
                HighlightPointsAtIndex(_currentIndex);
            }
        }

        private void HighlightPointsAtIndex(int index)
        {
            //Clear scatter series
            ClearHighlightedPoints();

            //Get line series
            var lineSeriesList = PlotModel.Series.OfType<LineSeries>().ToList();

            //Get scatter series
            var scatterSeriesList = PlotModel.Series.OfType<ScatterSeries>().ToList();

            // Only the first line series is checked for points. An empty graph is still redrawn so
            // that the cleared markers disappear.
            if (lineSeriesList.Count == 0 || lineSeriesList.First().Points.Count == 0)
            {
                //No data
                PlotModel.InvalidatePlot(true);

                return;
            }

            //Highlight points at index
            for (var i = 0; i < lineSeriesList.Count; i++)
            {
                // A series that holds no point at this index gets no highlight.
                if (index >= lineSeriesList[i].Points.Count)
                {
                    continue;
                }

                var originPoint = lineSeriesList[i].Points[index];
                var pointToAdd = new ScatterPoint(originPoint.X, originPoint.Y);

                // Each marker copies the X and Y of its line point, so it sits exactly on the
                // sample at that index.
                scatterSeriesList[i].Points.Add(pointToAdd);
            }

            //Update
            PlotModel.InvalidatePlot(true);
        }

        private void ClearHighlightedPoints()
        {
            //Clear scatter series
            foreach (var scatterSeries in PlotModel.Series.OfType<ScatterSeries>())
            {
                scatterSeries.Points.Clear();
            }
        }

        private void PlotModelOnUpdating(object sender, EventArgs e)
        {
            var lineSeriesCollection = PlotModel.Series.OfType<LineSeries>();

            var scatterSeriesCollection = PlotModel.Series.OfType<ScatterSeries>();

            //Iterate over both collections simultaneously
            foreach (var (lineSeries, scatterSeries) in lineSeriesCollection.Zip(scatterSeriesCollection, (ls, ss) => (ls, ss)))
            {
                // Zip stops at the shorter sequence, so a line series without a partner scatter
                // series is skipped.
                scatterSeries.IsVisible = lineSeries.IsVisible;
            }
        }

        /// <summary>
        /// The hit-test index can fall between two samples. Adding 0.5 and truncating rounds it to
        /// the nearest one: 3.6 becomes 4 and 3.4 becomes 3. The method is static and touches no
        /// panel state. It only publishes the rounded index.
        /// </summary>
        private static void LineSeriesOnMouseDown(object? sender, OxyMouseDownEventArgs e)
        {
            //Calculate index of nearest point
            var index = (int)(e.HitTestResult.Index + 0.5);

            //Show data by it's index
            EventNotifier.Publish(new GraphPointSelectedNotification(index));
        }
    }
}
