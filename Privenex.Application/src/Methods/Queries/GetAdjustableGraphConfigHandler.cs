/*
 * Reads the adjustable graph axis settings of the currently open method and copies them into DTOs.
 * The handler resolves the method from the request through the domain app. It maps the optional
 * X-axis value and each Y-axis value into a ValueConfigDto, converting the value type to its DTO
 * enum. It returns an already completed task, because none of this work is asynchronous.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Graphs;
using Privenex.Domain.Methods;
using Privenex.Domain.Methods.Values;
using MediatR;
using Utility.QueueableRequest;
using Utils.Common.Extensions;

namespace Privenex.Application.Methods.Queries;

public class GetAdjustableGraphConfigHandler : IQueueableRequestHandler<GetAdjustableGraphConfig, AdjustableGraphConfigDto>
{
    private readonly IDomainApp _app;

    public GetAdjustableGraphConfigHandler(IDomainApp app)
    {
        _app = app;
    }

    public Task<AdjustableGraphConfigDto> Handle(GetAdjustableGraphConfig request, CancellationToken cancellationToken)
    {
        // The request must resolve to a method. If it does not, the handler stops with an
        // exception, so no DTO is built.
        if (!request.TryGetMethodIdentity(_app, out Method method))
        {
            throw new InvalidOperationException("Method must be open.");
        }

        var adjustableGraphConfig = method.MethodConfig.AdjustableGraphConfig;
        // The X axis is optional. If no X value is configured, the DTO gets null rather than an
        // empty config, so callers must check for null.
        var xValueConfig = adjustableGraphConfig.XAxisValue == null
            ? null
            : new ValueConfigDto
                { ProbeId = adjustableGraphConfig.XAxisValue.ProbeId, ComputedValueType = adjustableGraphConfig.XAxisValue.ValueType.ConvertTo<ComputedValueTypeDto>() };
        // Y values keep their configured order. With no Y values, the result is an empty list, not
        // null.
        var yValueConfigs = adjustableGraphConfig.YAxisValues
            .Select(o => new ValueConfigDto()
                { ProbeId = o.ProbeId, ComputedValueType = o.ValueType.ConvertTo<ComputedValueTypeDto>() }).ToList();
        return Task.FromResult(new AdjustableGraphConfigDto(xValueConfig, yValueConfigs));
    }
}
