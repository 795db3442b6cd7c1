/*
 * Handles the reset command for global calibration settings by calling Reset on their settings
 * repository and returning an already completed task. It implements the plain MediatR
 * IRequestHandler rather than IQueueableRequestHandler, and it reads nothing from the request.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using MediatR;

namespace Privenex.Application.Settings.Commands
{
    public class ResetGlobalCalibrationSettingsHandler : IRequestHandler<ResetGlobalCalibrationSettings>
    {
        private readonly ISettingsRepository<GlobalCalibrationSettings> _settingsRepository;

        public ResetGlobalCalibrationSettingsHandler(ISettingsRepository<GlobalCalibrationSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetGlobalCalibrationSettings request, CancellationToken cancellationToken)
        {
            _settingsRepository.Reset();

            return Task.CompletedTask;
        }
    }
}
