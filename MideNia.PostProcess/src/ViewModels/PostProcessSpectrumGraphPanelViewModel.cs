/*
 * Shows the spectrum graph for one time moment of a stopped measurement. When a measurement stops,
 * it loads the spectrum at time index 0. After that, each data-seeker change loads the spectrum at
 * the seeker's domain index, but only while the measurement is stopped and this panel is
 * activated. Both paths send the same mediator query, draw any non-null result and then redraw the
 * plot.
 */
using System;
using System.Threading.Tasks;
using Privenex.Application.Requests.Measurement.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Infrastructure;
using MideNia.Common.Commands;
using MideNia.Common.Graph.ViewModels;
using Privenex.WpfUtils.Tasks;
using MediatR;
using Prism.Commands;
using Utils.Logger;

namespace MideNia.PostProcess.ViewModels
{
    public class PostProcessSpectrumGraphPanelViewModel : SpectrumGraphPanelViewModel, IPostProcessSpectrumGraphPanelViewModel
    {
        public PostProcessSpectrumGraphPanelViewModel(IMediator mediator, IUiUpdateTimer uiTimer, IApplicationCommands applicationCommands) : base(mediator, uiTimer)
        {
            // Subscribes this view model to the shared data-seeker command, so seeker moves reach
            // OnDataSeekerChanged.
            var command = new DelegateCommand<DataSeekerCurrentValue>(OnDataSeekerChanged);
            applicationCommands.DataSeekerChangedCommand.RegisterCommand(command);
        }

        private static readonly ILogger Log = LogManager.GetLogger(typeof(PostProcessSpectrumGraphPanelViewModel));

        protected override async Task OnMeasurementStopped()
        {
            await base.OnMeasurementStopped().ConfigureAwait(true);
            if (MethodId is null)
                throw new InvalidOperationException("Method must be open.");
            // Index 0 shows the first time moment as soon as the measurement stops.
            var dto = await Mediator.Send(new GetSpectrumValuesForTime(MethodId, 0)).ConfigureAwait(true);
            if (dto != null)
            {
                ShowDataForSingleTimeMoment(dto);
            }

            // The plot is redrawn even when the query returned null.
            PlotModel.InvalidatePlot(true);
        }

        private void OnDataSeekerChanged(DataSeekerCurrentValue currentValue)
        {
            // Seeker moves during a running measurement, or while this panel is inactive, are
            // ignored.
            if (IsMeasurementStopped && IsActivated)
            {
                // The task is not awaited here; it is handed to WithLogger together with this
                // class's logger.
                OnDataSeekerChangedAsync(currentValue.DomainIndex).WithLogger(Log);
            }
        }

        private async Task OnDataSeekerChangedAsync(int timeIndex)
        {
            // Because this method is async, this exception surfaces through the returned task, not
            // in OnDataSeekerChanged.
            if(MethodId is null)
                throw new InvalidOperationException("Method must be open.");
            var dto = await Mediator.Send(new GetSpectrumValuesForTime(MethodId, timeIndex)).ConfigureAwait(true);
            if (dto != null)
            {
                ShowDataForSingleTimeMoment(dto);
            }

            PlotModel.InvalidatePlot(true);
        }
    }
}
