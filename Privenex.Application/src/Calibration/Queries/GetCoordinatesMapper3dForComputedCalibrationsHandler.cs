/*
 * Builds a 3D display coordinates mapper from computed calibrations. The request's correspondence
 * finder options and stereo estimates are converted to domain form, then the work is delegated to
 * the mapper factory, which receives the computed calibrations, camera pairs and raw-mapper flag
 * unchanged.
 */
using Privenex.Application.Calibration.Services;
using Privenex.Application.Common.Services;
using Privenex.Application.Methods.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Application.Requests.Common.Services;
using MediatR;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
  public class GetCoordinatesMapper3dForComputedCalibrationsHandler : IQueueableRequestHandler<GetCoordinatesMapper3dForComputedCalibrations, IDisplayCoordinatesMapperWithOptions3D>

  {
    private readonly IDisplayCoordinatesMapperFactory _mapperFactory;

    public GetCoordinatesMapper3dForComputedCalibrationsHandler(IDisplayCoordinatesMapperFactory mapperFactory)
    {
      _mapperFactory = mapperFactory ?? throw new ArgumentNullException(nameof(mapperFactory));
    }

    public Task<IDisplayCoordinatesMapperWithOptions3D> Handle(GetCoordinatesMapper3dForComputedCalibrations request, CancellationToken cancellationToken)
    {
      var cfOptions = OptionsAssembler.CorrespondenceFinderOptionsDtoToDomain(request.CorrespondenceFinderOptions);
      // A null StereoEstimates stays null through the ?. chain and is passed on as null; otherwise
      // every item must be a StereoEstimates or Cast throws.
      var estimates = request.StereoEstimates?.Cast<StereoEstimates>().Select(item => item.Estimates).ToList();
      var mapper = _mapperFactory.CreateMapper3DFromComputedCalibrations(request.ComputedCalibrations, request.CameraPairs, cfOptions, estimates, request.UseRawMapper);
      // The factory call runs synchronously, so the returned task is already completed.
      return Task.FromResult(mapper);
    }
  }
}
