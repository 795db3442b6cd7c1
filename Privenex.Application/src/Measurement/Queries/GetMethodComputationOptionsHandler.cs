/*
 * Converts the open method's global computation options into a DTO for the caller. Both an open
 * method and options that are already set are required, otherwise it throws
 * InvalidOperationException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Measurement.Queries;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Measurement.Queries {
public class GetMethodComputationOptionsHandler : IQueueableRequestHandler<GetMethodComputationOptions, MethodComputationOptionsDto> {
    private readonly IDomainApp _app;

    public GetMethodComputationOptionsHandler(IDomainApp app) {
        _app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task<MethodComputationOptionsDto> Handle(GetMethodComputationOptions request, CancellationToken cancellationToken) {
        if (!request.TryGetMethodIdentity(_app, out var method))
            throw new InvalidOperationException("Method must be open");
        // Null options throw here rather than being passed on to the assembler.
        if (method.MethodConfig.ComputationOptions == null)
            throw new InvalidOperationException("Computation Options should be already set.");

        // The DTO is built from the method config as it stands at call time and is returned as a
        // task that has already completed.
        return Task.FromResult(OptionsAssembler.GlobalComputationOptionsToDto(method.MethodConfig.ComputationOptions));
    }
}
}
