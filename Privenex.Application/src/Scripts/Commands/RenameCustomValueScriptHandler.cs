/*
 * Renames a custom value script and carries the new name into the open method, so that its
 * computed value and outputs follow the script. The method must resolve and the old script must
 * exist; then the repository renames the script. If the method computes that custom value, its
 * computed value config is rebuilt under a new id, and for a realtime method every output fed by
 * it is pointed at the new id. A notification then asks for measured values to be recalculated.
 * When the method does not use the script, only the repository changes.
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
using Privenex.Domain.Outputs;
using Utility.QueueableRequest;
using Utils.Common.Extensions;
using Utils.Logger;

namespace Privenex.Application.Scripts.Commands
{
    public class RenameCustomValueScriptHandler : IQueueableRequestHandler<RenameCustomValueScript>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(RenameCustomValueScriptHandler));
        private readonly IDomainApp _app;
        private readonly ICustomValueScriptRepository _repository;

        public RenameCustomValueScriptHandler(IDomainApp app,
                                              ICustomValueScriptRepository repository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public Task Handle(RenameCustomValueScript request, CancellationToken ct)
        {
            // The method check comes before the repository rename, so a request without a method
            // leaves the script name as it was.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open.");
            }

            if (!_repository.Contains(request.OldScriptName))
            {
                throw new FileNotFoundException($"Custom value script '{request.OldScriptName}' not found.");
            }

            this._repository.Rename(request.OldScriptName, request.NewScriptName);
            Log.Info($"Custom value script '{request.OldScriptName}' has been renamed to '{request.NewScriptName}'");

            // Looked up by the old name; ?.Id gives null when no computed value matches, and then
            // only the rename itself has happened.
            var valueId = method.ComputedValues.FirstOrDefault(o => o.Id.IsCustomValue && o.Id.ProbeId == request.OldScriptName)?.Id;
            if (valueId == null)
            {
                return Task.CompletedTask;
            }

            // The new id keeps the old value type; only the probe id, which is the script name,
            // changes.
            var newValueId = new ProbeValueId(request.NewScriptName, valueId.ValueType);

            // Mind the argument order: the new id comes first here but second in
            // UpdateOutputValueConfigs.
            UpdateComputedValueConfigs(method, newValueId, valueId);
            if (method is RealtimeMethod realtimeMethod)
            {
                UpdateOutputValueConfigs(realtimeMethod, valueId, newValueId);
            }

            // publish event to update calculated values
            EventNotifier.Publish(new MeasuredValuesUpdatedNotification(method.Id));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the old computed value config with a copy under the new id that keeps the
        /// averaging, tare and threshold settings. The caller guarantees the old id is present;
        /// otherwise First throws.
        /// </summary>
        private static void UpdateComputedValueConfigs(Method method, ProbeValueId newProbeValueId, ProbeValueId oldProbeValueId)
        {
            var configs = method.ComputedValues.ToList();
            var oldComputedValue = method.ComputedValues.First(o => o.Id == oldProbeValueId);
            var newComputedValue = new ComputedValueConfig(newProbeValueId)
            {
                AveragingSec = oldComputedValue.AveragingSec,
                TareValue = oldComputedValue.TareValue,
                TareAtStart = oldComputedValue.TareAtStart,
                ThresholdValue = oldComputedValue.ThresholdValue,
                ThresholdCondition = oldComputedValue.ThresholdCondition.ConvertTo<ThresholdConditionType>(),
            };

            // Removing by id and then appending moves the renamed value to the end: [A, Old, B]
            // becomes [A, B, New].
            configs = configs.Where(o => o.Id != oldComputedValue.Id).ToList();
            configs.Add(newComputedValue);
            method.SetComputedValues(configs);
        }

        /// <summary>
        /// Only realtime methods have output configs; each output of the old value keeps its own id
        /// and range and only its source value changes, and nothing happens when no output uses
        /// the old value.
        /// </summary>
        private static void UpdateOutputValueConfigs(RealtimeMethod method, ProbeValueId oldProbeValueId, ProbeValueId newProbeValueId)
        {
            var oldOutputValues = method.OutputValues.Where(o => o.ProbeValueId == oldProbeValueId).ToList();
            if (oldOutputValues.Count == 0)
            {
                return;
            }
            // Select is lazy, so these configs are only created when AddRange enumerates them
            // below.
            var newOutputValues = oldOutputValues.Select(oldOutputValue => new OutputValueConfig(newProbeValueId, oldOutputValue.Id)
            {
                MinValue = oldOutputValue.MinValue,
                MaxValue = oldOutputValue.MaxValue,
                IncrementSize = oldOutputValue.IncrementSize,
            });

            // Outputs of other values keep their order, and the rebuilt outputs are appended after
            // them.
            var configs = method.OutputValues.Where(o => o.ProbeValueId != oldProbeValueId).ToList();
            configs.AddRange(newOutputValues);
            method.SetOutputValues(configs);
        }
    }
}
