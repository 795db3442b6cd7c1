/*
 * Returns every name that the injected calibration repository yields from FindAll, as a new list.
 * The base is generic so that 2D and 3D handlers can share it.
 */
using System;
using Privenex.Domain.Calibrations;
using MediatR;
using Privenex.Application.Requests.Methods.Queries;
using Privenex.Domain.Repositories;
using System.Linq;
using System.Collections.Generic;

namespace Privenex.Application.Methods.Queries;

public abstract class GetAllCalibrationNamesHandlerBase<T> where T : class, ICalibration
{
    private readonly IRepository<T> _calibrationRepository;

    protected GetAllCalibrationNamesHandlerBase(IRepository<T> calibrationRepository)
    {
        // The null check here means Handle can rely on a repository being present.
        _calibrationRepository = calibrationRepository ?? throw new ArgumentNullException(nameof(calibrationRepository));
    }

    protected List<string> Handle()
    {
        // With no stored calibrations, this gives an empty list.
        return _calibrationRepository.FindAll().ToList();
    }
}
