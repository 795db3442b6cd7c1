/*
 * Builds OpticalCameraAccessor instances from a stored 2D calibration, whose camera models supply
 * the camera ids and non-trackable flags in model order. The path by calibration id takes AoIs
 * from the currently open camera manager. The OfflineMethod path takes them from the method's
 * image setup and needs no open cameras.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Privenex.Application.Requests.Cameras.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;

namespace Privenex.Application.Cameras.Services;

internal class OpticalCameraAccessorFactory : IOpticalCameraAccessorFactoryInternal
{
    private readonly IDomainApp _app;
    private readonly IRepository<Calibration2D> _calibrationRepository;

    public OpticalCameraAccessorFactory(IDomainApp app, IRepository<Calibration2D> calibrationRepository)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
    }

    public IOpticalCameraAccessor Create(string calibration2dId)
    {
        var (cameraIds, flags) = GetCameraIdsAndFlags(calibration2dId);
        return Create(cameraIds, flags);
    }
    
    public IOpticalCameraAccessor Create(OfflineMethod method)
    {
        if (method == null) throw new ArgumentNullException(nameof(method));
        // A 3D method is rejected before any calibration is loaded.
        if (method.Is3D) throw new InvalidOperationException("OpticalCameraAccessor requires a 2D method.");

        // The method config's CalibrationName is what is passed as the calibration id to load.
        var (cameraIds, flags) = GetCameraIdsAndFlags(method.MethodConfig.CalibrationName);
        return new OpticalCameraAccessor(cameraIds, flags, method.ImageSetup.AoIs);
    }
    

    private IOpticalCameraAccessor Create(IReadOnlyList<string> cameraIds, IReadOnlyList<bool> nonTrackableFlags)
    {
        // Checked here so a missing camera manager gives a clear message instead of the accessor's
        // ArgumentNullException.
        if (_app.CameraManager == null)
        {
            throw new InvalidOperationException("No camera is open.");
        }

        return new OpticalCameraAccessor(cameraIds, nonTrackableFlags, _app.CameraManager);
    }

    private (string[], bool[]) GetCameraIdsAndFlags(string calibration2dId)
    {
        if (calibration2dId == null)
        {
            throw new ArgumentNullException(nameof(calibration2dId));
        }

        var calibration = _calibrationRepository.Load(calibration2dId);
        var cameraModels = calibration.GetCameraModels();
        // Ids and flags come from the same model list, so their positions stay aligned.
        var ids = cameraModels.Select(item => item.CameraId).ToArray();
        var flags = cameraModels.Select(item => item.IsNonTrackable).ToArray();

        return (ids, flags);
    }
}
