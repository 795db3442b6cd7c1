/*
 * Converts the request's vector display options into domain form and stores them on the open
 * method's config. It then publishes a change notification carrying the method id and the options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using MediatR;
using Utils.Common.Extensions;
using static Privenex.Infrastructure.EventNotifier;

namespace Privenex.Application.Methods.Commands
{
    public class SetMethodVectorOptionsHandler : IRequestHandler<Application.Requests.Methods.Commands.SetMethodVectorOptions>
    {
        public SetMethodVectorOptionsHandler(IDomainApp app)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
        }

        public Task Handle(Application.Requests.Methods.Commands.SetMethodVectorOptions request, CancellationToken cancellationToken)
        {
            if (_app.Method == null)
            {
                throw new InvalidOperationException("Method must be open.");
            }

       
            _app.Method.MethodConfig.VectorOptions = OptionsAssembler.VectorDisplayOptionsDtoToDomain(request.MethodVectorOptions);
            
            // The notification carries the DTO as received, not the converted domain options, so
            // listeners see the request's form.
            Publish(new MethodVectorOptionsChanged(_app.Method.Id, request.MethodVectorOptions));

            return Task.CompletedTask;
        }
        private readonly IDomainApp _app;
    }
}
