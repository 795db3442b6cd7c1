/*
 * Stores a new computation step on the RecordInfo of the open offline method. Requests that don't
 * match the open method are ignored. A method with no RecordInfo, or one that carries a
 * ResultsInfo, is rejected with InvalidOperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class SetComputationStepHandler : IQueueableRequestHandler<SetComputationStep>
    {
        private readonly IDomainApp _app;

        public SetComputationStepHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(SetComputationStep request, CancellationToken cancellationToken)
        {
            if (!request.TryGetOfflineMethodIdentity(_app, out OfflineMethod method))
                return Task.CompletedTask;

            // Checked before the ResultsInfo test, so a method missing both reports the RecordInfo
            // error.
            if (method.RecordInfo == null)
                throw new InvalidOperationException("RecordInfo must be set before setting computation step.");

            if (method.ResultsInfo != null)
                throw new InvalidOperationException("ResultsInfo must be set after setting computation range.");

            // The value is written exactly as given; this handler does no range check on the step.
            method.RecordInfo.ComputationStep = request.ComputationStep;

            return Task.CompletedTask;
        }
    }
}
