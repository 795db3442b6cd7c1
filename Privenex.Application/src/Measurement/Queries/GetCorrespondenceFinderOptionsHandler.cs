/*
 * Answers a queued request for the correspondence finder options of the open method and converts
 * them to a DTO through OptionsAssembler. Only a 3D method configuration carries these options, so
 * any other configuration gives null instead of an error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Domain.Common;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Common.Requests;
using Privenex.Domain.Methods;

using QueryHandler = Utility.QueueableRequest.IQueueableRequestHandler<Privenex.Application.Requests.Measurement.Queries.GetCorrespondenceFinderOptions, Privenex.Application.Requests.Methods.Dtos.CorrespondenceFinderOptionsDto>;

namespace Privenex.Application.Measurement.Queries
{
    public class GetCorrespondenceFinderOptionsHandler : QueryHandler
    {
        private readonly IDomainApp _app;
        public GetCorrespondenceFinderOptionsHandler(IDomainApp app) 
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<CorrespondenceFinderOptionsDto> Handle(GetCorrespondenceFinderOptions request, CancellationToken cancellationToken)
        {
            // Having no resolvable method is an error here, while a configuration that is not 3D
            // is not.
            if (!request.TryGetMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Method must be open.");


            if (!(method.MethodConfig is MethodConfig3D config3D))
                return Task.FromResult<CorrespondenceFinderOptionsDto>(null);


            // A 3D configuration without options throws, so callers can tell this state apart from
            // the null returned for methods that are not 3D.
            if (config3D.CorrespondenceFinderOptions is null)
                throw new InvalidOperationException("Correspondence Finder Options should be already set.");

            return Task.FromResult(OptionsAssembler.CorrespondenceFinderOptionsDomainToDto(config3D.CorrespondenceFinderOptions));
        }
    }
}
