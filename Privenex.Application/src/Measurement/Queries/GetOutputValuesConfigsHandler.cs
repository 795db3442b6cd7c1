/*
 * Returns the open realtime method's value configurations as a DTO. Input, output and computed
 * values are assembled together with the probes and the custom value script repository. The DTO
 * also carries the method's triggered recording mode flag. Without a matching open realtime
 * method, the handler throws rather than returning an empty result.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using Privenex.Domain.Repositories;
using Privenex.Domain.Utilities;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries
{
    public class GetOutputValuesConfigsHandler : IQueueableRequestHandler<GetOutputValuesConfigs, OutputValueConfigsDto>
    {
        private readonly IDomainApp _app;
        private readonly ICustomValueScriptRepository _scriptRepository;

        public GetOutputValuesConfigsHandler(IDomainApp app, ICustomValueScriptRepository scriptRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));
        }

        public Task<OutputValueConfigsDto> Handle(GetOutputValuesConfigs request, CancellationToken cancellationToken)
        {
            if (!request.TryGetRealtimeMethodIdentity(_app, out var realtimeMethodConfig))
            {
                throw new InvalidOperationException("A real-time method must be open.");
            }

            // ToList runs the assembler's sequence once, here, so the DTO holds a materialised
            // list rather than a query over the method's collections.
            var values = MethodAssembler.ValueConfigDomainToDto(realtimeMethodConfig.InputValues,
                realtimeMethodConfig.OutputValues,
                realtimeMethodConfig.ComputedValues,
                realtimeMethodConfig.Probes,
                _scriptRepository).ToList();

            // All the work is done synchronously, and Task.FromResult only wraps the finished DTO.
            return Task.FromResult(new OutputValueConfigsDto
            {
                Values = values,
                IsTriggeredRecordingModeEnabled = realtimeMethodConfig.MeasurementConfig.IsTriggeredRecordingModeEnabled
            });
        }
    }
}
