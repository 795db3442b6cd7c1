/*
 * Answers a queued request for the value configurations of the open method, turning its input,
 * computed and probe values into DTOs through MethodAssembler and the custom value script
 * repository. Real-time methods also add their output values, so the method's runtime type picks
 * which assembler overload is used.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Common.Requests;

using QueryHandler = Utility.QueueableRequest.IQueueableRequestHandler<Privenex.Application.Requests.Methods.Queries.GetComputedValuesConfigs, System.Collections.Generic.IList<Privenex.Application.Requests.Methods.Dtos.ValueConfigDto>>;
namespace Privenex.Application.Measurement.Queries
{
    public class GetComputedValuesConfigsHandler : QueryHandler
    {
        private readonly IDomainApp _app;
        private readonly ICustomValueScriptRepository _scriptRepository;

        public GetComputedValuesConfigsHandler(IDomainApp app, ICustomValueScriptRepository scriptRepository) 
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _scriptRepository = scriptRepository ?? throw new ArgumentNullException(nameof(scriptRepository));
        }

        public Task<IList<ValueConfigDto>> Handle(GetComputedValuesConfigs request, CancellationToken cancellationToken)
        {
            // When no method can be resolved from the request and the app, the query throws
            // instead of returning an empty list; a method that is not real-time still passes this
            // check and goes to the second branch below.
            if (!request.TryGetMethodIdentity(_app, out var method))
                throw new InvalidOperationException("A real-time method must be open.");


            // The pattern match picks the overload: a RealtimeMethod passes its OutputValues as
            // the second argument, while any other method passes only its inputs, computed values
            // and probes.
            var result = method is RealtimeMethod realtimeMethod
                ? MethodAssembler.ValueConfigDomainToDto(method.InputValues, realtimeMethod.OutputValues, method.ComputedValues, method.Probes, _scriptRepository)
                : MethodAssembler.ValueConfigDomainToDto(method.InputValues, method.ComputedValues, method.Probes, _scriptRepository);

            // The work is synchronous, so the result is wrapped in an already completed task to
            // fit the handler interface.
            return Task.FromResult(result);
        }
    }
}
