/*
 * Creates a value converter service bound to the method named in the request, and throws when that
 * method is not open.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Services;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Services;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="CreateMethodValueConverterService"/>.
    /// </summary>
    public class CreateMethodValueConverterServiceHandler :
        IQueueableRequestHandler<CreateMethodValueConverterService, IMethodValueConverterService>
    {
        private readonly IDomainApp _app;

        public CreateMethodValueConverterServiceHandler(IDomainApp app)
        {
            _app = app;
        }

        public Task<IMethodValueConverterService> Handle(
            CreateMethodValueConverterService request, CancellationToken cancellationToken)
        {
            // A request whose method is not open is refused with InvalidOperationException instead
            // of a null result.
            if (!request.TryGetMethodIdentity(_app, out var method))
            {
                throw new InvalidOperationException("Method must be open.");
            }

            // Each request gets a new service built on the found method; the handler keeps no
            // reference to it.
            return Task.FromResult<IMethodValueConverterService>(new MethodValueConverterService(method));
        }
    }
}
