/*
 * Handles the MercuryRt command that loads a project and sets its plane offset from a round
 * specimen diameter, using the method-switching logic of SwitchMethodHandlerBase. Before
 * delegating, it enables the output device's loaded notification and halves the requested value.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Api.Commands;
using Privenex.Application.Common.Helpers;
using Privenex.Application.Methods.Commands;
using Privenex.Application.Requests.Methods.Dtos;
using Privenex.Application.Measurement.Commands;
using Privenex.Domain;
using Privenex.Domain.Common;
using Privenex.Domain.Devices;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using Utility.Messaging.Protocols.MercuryRt;

namespace Privenex.Application.Devices.Commands.MercuryRt;

public class LoadProjectForDiameterHandler : SwitchMethodHandlerBase, IApiCommandHandler<MercuryRtLoadProjectForDiameter>
{
    public Task Handle(MercuryRtLoadProjectForDiameter request, CancellationToken cancellationToken)
    {
        // The request value is divided by this, so a value of 30 becomes 15 and is passed with the
        // RoundSpecimenDiameter offset type.
        int ProductMultiplier = 2;

        // Enabled synchronously before the switch begins, so it is already set when the base
        // starts loading, whether or not that load succeeds.
        _mercuryRtOutputDevice.EnableLoadedNotification();

        // The cast makes the division decimal, so a value of 15 gives 7.5 rather than an integer
        // result.
        var value = (decimal)request.Value / ProductMultiplier;
        return Handle(request.ProjectPath, value, PlaneOffsetTypeDto.RoundSpecimenDiameter, cancellationToken);
    }

    public LoadProjectForDiameterHandler(IDomainApp app, MethodRepositoryHelper methodRepositoryHelper,
        OpenMethodHandler openMethodHandler, CloseMethodHandler closeMethodHandler,
        ClosePostProcessMethodHandler closePostProcessMethodHandler, IMercuryRtOutputDevice mercuryRtOutputDevice)
        : base(app, methodRepositoryHelper, openMethodHandler, closeMethodHandler, closePostProcessMethodHandler)
    {
        this._mercuryRtOutputDevice = mercuryRtOutputDevice;
    }

    private readonly IMercuryRtOutputDevice _mercuryRtOutputDevice;
}
