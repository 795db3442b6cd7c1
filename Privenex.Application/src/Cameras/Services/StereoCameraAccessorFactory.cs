/*
 * Creates live stereo camera accessors over the open camera group, either from given stereo pairs
 * or from the pairs of a stored 3D calibration. The second path loads the calibration and then
 * delegates to the first.
 */
using System;
using System.Collections.Generic;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Cameras;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Application.Requests.Cameras.Services;
using GalriNor.Types.Calibration.Stereo3D;

namespace Privenex.Application.Cameras.Services;

internal class StereoCameraAccessorFactory : IStereoCameraAccessorFactory
{
    private readonly IDomainApp _app;
    private readonly IRepository<Calibration3D> _calibrationRepository;

    public StereoCameraAccessorFactory(IDomainApp app, IRepository<Calibration3D> calibrationRepository)
    {
        _app = app ?? throw new ArgumentNullException(nameof(app));
        _calibrationRepository = calibrationRepository;
    }


    public IStereoCameraAccessor Create(IReadOnlyList<StereoCameraPair> pairs)
    {
        if (pairs == null) throw new ArgumentNullException(nameof(pairs));
        // An open camera manager is required; the accessor's constructor then rejects pairs that
        // name cameras which are not open.
        if (_app.CameraManager == null) throw new InvalidOperationException("No camera is open.");
        return new StereoCameraAccessor(pairs, _app.CameraManager);
    }


    public IStereoCameraAccessor Create(string calibration3dId)
    {
        if (calibration3dId == null)
            throw new ArgumentNullException(nameof(calibration3dId));

        // The calibration is loaded before Create checks for an open camera manager.
        StereoCameraPair[] pairs = _calibrationRepository.Load(calibration3dId).GetStereoPairs();

        return Create(pairs);
    }
}
