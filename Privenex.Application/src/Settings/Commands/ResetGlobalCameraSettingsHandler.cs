/*
 * Handles the reset command for global camera settings by calling Reset on their repository and
 * returning a completed task. Like the calibration reset, it implements plain MediatR
 * IRequestHandler, and it ignores the request's content.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Cameras;
using Privenex.Domain.Repositories;
using MediatR;

namespace Privenex.Application.Settings.Commands
{
    public class ResetGlobalCameraSettingsHandler : IRequestHandler<ResetGlobalCameraSettings>
    {
        private readonly ISettingsRepository<GlobalCameraSettings> _settingsRepository;

        public ResetGlobalCameraSettingsHandler(ISettingsRepository<GlobalCameraSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetGlobalCameraSettings request, CancellationToken cancellationToken)
        {
            _settingsRepository.Reset();

            return Task.CompletedTask;
        }
    }
}
