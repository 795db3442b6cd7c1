/*
 * Records in the persistence settings whether the application has already run. It loads the
 * current persistence settings, sets PrivenexAlreadyRun from the request's AlreadyRun and saves
 * them back. Loading first means the other persisted values are written back unchanged.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Commands;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;
namespace Privenex.Application.Settings.Commands
{
    public class SetPrivenexAlreadyRunHandler : IQueueableRequestHandler<SetPrivenexAlreadyRun>
    {
        private readonly IPersistenceSettingsRepository _persistenceSettingsRepository;
        public SetPrivenexAlreadyRunHandler(IPersistenceSettingsRepository persistenceSettingsRepository)
        {
            _persistenceSettingsRepository = persistenceSettingsRepository;
        }

        public Task Handle(SetPrivenexAlreadyRun request, CancellationToken ct)
        {
            var settings = _persistenceSettingsRepository.Load();
            settings.PrivenexAlreadyRun = request.AlreadyRun;
            _persistenceSettingsRepository.Save(settings);
            return Task.CompletedTask;
        }
    }
}
