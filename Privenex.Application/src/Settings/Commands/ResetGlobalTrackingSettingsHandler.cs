/*
 * Hands the whole global tracking settings to the repository's Reset. The correspondence finder
 * and method computation handlers instead rebuild the settings and keep their other values. This
 * handler implements plain MediatR IRequestHandler and returns a completed task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Computation;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;

namespace Privenex.Application.Settings.Commands
{
    public class ResetGlobalTrackingSettingsHandler : IRequestHandler<ResetGlobalTrackingSettings>
    {
        private readonly ISettingsRepository<GlobalTrackingSettings> _settingsRepository;

        public ResetGlobalTrackingSettingsHandler(ISettingsRepository<GlobalTrackingSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetGlobalTrackingSettings request, CancellationToken cancellationToken)
        {
            _settingsRepository.Reset();

            return Task.CompletedTask;
        }
    }
}
