/*
 * Returns the open method's vibrography options as a DTO, converted by OptionsAssembler from the
 * method config.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;

namespace Privenex.Application.Methods.Queries
{
    /// <summary>
    /// Handler for <see cref="GetMethodVibrographyOptions"/>
    /// </summary>
    public class GetMethodVibrographyOptionsHandler : IRequestHandler<GetMethodVibrographyOptions, MethodVibrographyOptionsDto>
    {
        private readonly IDomainApp _app;

        public GetMethodVibrographyOptionsHandler(
            IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task<MethodVibrographyOptionsDto> Handle(GetMethodVibrographyOptions request, CancellationToken cancellationToken)
        {
            // This query throws when the request does not resolve to the open method, unlike the
            // queries here that return an empty result.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open");
            }

            // The options are read from the in-memory method config on each call. Nothing is
            // loaded from a repository.
            var result = OptionsAssembler
                .VibrographyOptionsToDto(method.MethodConfig.VibrographyOptions);

            return Task.FromResult(result);
        }
    }
}
