/*
 * Converts the request's vibrography options into domain form and stores them on the currently
 * open method's config, failing when no method is open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Methods.Dtos;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using MediatR;

namespace Privenex.Application.Methods.Commands
{
    public class SetMethodVibrographyOptionsHandler : IRequestHandler<Application.Requests.Methods.Commands.SetMethodVibrographyOptions>
    {
        public SetMethodVibrographyOptionsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(Application.Requests.Methods.Commands.SetMethodVibrographyOptions request, CancellationToken cancellationToken)
        {
            if (_app.Method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }
            
            // The whole options object is replaced. No notification is published here, so nothing
            // else is told of the change.
            _app.Method.MethodConfig.VibrographyOptions = OptionsAssembler.VibrographyOptionsDtoToDomain(request.MethodVibrographyOptions);
            
            return Task.CompletedTask;
        }
        private readonly IDomainApp _app;
    }
}
