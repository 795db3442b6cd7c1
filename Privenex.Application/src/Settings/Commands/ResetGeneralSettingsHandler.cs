/*
 * Handles the reset-general-settings command by calling Reset on the general settings repository
 * and returning a completed task. Nothing in the request is read, and the repository decides what
 * the stored settings become.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Repositories;
using Privenex.Domain.Settings;
using MediatR;
using Utility.QueueableRequest;
namespace Privenex.Application.Settings.Commands
{
    public class ResetGeneralSettingsHandler : IQueueableRequestHandler<ResetGeneralSettings>
    {
        private readonly ISettingsRepository<GeneralSettings> _settingsRepository;
        public ResetGeneralSettingsHandler(ISettingsRepository<GeneralSettings> settingsRepository)
        {
            _settingsRepository = settingsRepository ?? throw new ArgumentNullException(nameof(settingsRepository));
        }

        public Task Handle(ResetGeneralSettings request, CancellationToken cancellationToken)
        {
            _settingsRepository.Reset();
            return Task.CompletedTask;
        }
    }
}
