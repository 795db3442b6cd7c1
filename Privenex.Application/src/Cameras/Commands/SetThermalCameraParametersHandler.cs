/*
 * Applies a mapped temperature range and radiation parameters, taken from one DTO, to the thermal
 * cameras of the domain app's camera manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Cameras.Commands;
using Privenex.Domain.Common;
using Utility.QueueableRequest;

namespace Privenex.Application.Cameras.Commands;

public class SetThermalCameraParametersHandler : IQueueableRequestHandler<SetThermalCameraParameters>
{
    private readonly IDomainApp _app;

    public SetThermalCameraParametersHandler(IDomainApp app)
    {
        this._app = app ?? throw new ArgumentNullException(nameof(app));
    }

    public Task Handle(SetThermalCameraParameters request, CancellationToken cancellationToken)
    {
        // A missing camera manager and a manager without thermal cameras are both rejected before
        // anything is changed.
        if (this._app.CameraManager is null)
        {
            throw new NullReferenceException(nameof(this._app.CameraManager));
        }

        if (!this._app.CameraManager.HasThermalCameras)
        {
            throw new InvalidOperationException($"There is no thermal camera available to set the parameters to.");
        }

        // The range is set first; if setting the radiation parameters then throws, the new range
        // stays applied.
        this._app.CameraManager.SetMappedTemperatureRange(request.Dto.MappedTemperatureRange);
        // Values are converted to float, and a null ambient temperature stays null.
        this._app.CameraManager.SetRadiationParameters((float) request.Dto.Emissivity, (float) request.Dto.Transmittance,
            (float?) request.Dto.AmbientTemperature);

        return Task.CompletedTask;
    }
}
