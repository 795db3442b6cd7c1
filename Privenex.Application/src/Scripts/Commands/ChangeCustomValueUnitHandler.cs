/*
 * Changes the unit stored with a custom value script. When the open method computes that custom
 * value, it also publishes a notification so that measured values are refreshed. The script must
 * exist and a method must resolve from the request against the domain app. Both checks run before
 * anything is saved, so a failed check leaves the repository untouched.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Measurement.Notifications;
using Privenex.Application.Requests.Scripts.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Utility.QueueableRequest;

namespace Privenex.Application.Scripts.Commands
{
    public class ChangeCustomValueUnitHandler : IQueueableRequestHandler<ChangeCustomValueUnit>
    {
        private readonly IDomainApp _app;
        private readonly ICustomValueScriptRepository _repository;

        public ChangeCustomValueUnitHandler(IDomainApp app, ICustomValueScriptRepository repository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(ChangeCustomValueUnit request, CancellationToken cancellationToken)
        {
            if (!_repository.Contains(request.ScriptName))
            {
                throw new FileNotFoundException($"Requested script '{request.ScriptName}' not found.");
            }

            // Checked before the save, so a request without a resolvable method changes nothing.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open.");
            }

            var script = _repository.Load(request.ScriptName);
            script.Unit = request.Unit;
            _repository.Save(script);

            // publish event to update calculated values
            var computedValue = method.ComputedValues.FirstOrDefault(o => o.Id.IsCustomValue && o.Id.ProbeId == request.ScriptName);
            if (computedValue != null)
            {
                EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));
            }

            return Task.CompletedTask;
        }
    }
}
