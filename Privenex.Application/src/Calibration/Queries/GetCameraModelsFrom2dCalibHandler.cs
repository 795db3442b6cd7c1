/*
 * Answers a queued query by loading the named 2D calibration and returning each of its camera
 * models wrapped as a computed calibration. The whole lookup runs synchronously, and the result is
 * handed back as an already completed task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Application.Requests.Calibration.Services;
using Privenex.Domain.Calibrations;
using Privenex.Domain.Repositories;
using GalriNor.Calibration.Intrinsics;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Main handler of requests.
    /// </summary>
    public class GetCameraModelsFrom2dCalibHandler : IQueueableRequestHandler<GetCameraModelsFrom2dCalib, IReadOnlyList<IComputedCalibration>>
    {
        private readonly IRepository<Calibration2D> _repository;

        public GetCameraModelsFrom2dCalibHandler(IRepository<Calibration2D> repository)
        {
            if (repository == null)
            {
                throw new ArgumentNullException("repository");
            }

            _repository = repository;
        }

        /// <summary>
        /// Loads the camera models and returns them.
        /// </summary>
        public Task<IReadOnlyList<IComputedCalibration>> Handle(GetCameraModelsFrom2dCalib request, CancellationToken cancellationToken)
        {
            // ToList runs the lazy Select right away, so each model is wrapped before the task is
            // returned rather than when the caller enumerates. The list keeps the model order of
            // GetCameraModels.
            return Task.FromResult<IReadOnlyList<IComputedCalibration>>(_repository.Load(request.CalibrationName).GetCameraModels().
                                                                            Select(o => new CameraModelCalibration(o)).ToList());
        }
    }
}
