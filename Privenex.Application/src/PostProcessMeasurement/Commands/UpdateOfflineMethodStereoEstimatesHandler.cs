/*
 * Merges new stereo estimates into a 3D offline record. It checks that the named method exists and
 * loads the record's stored estimate data. It appends each stored array to the new array at the
 * same position, prunes the merged arrays against the first images' areas of interest and the
 * template side, and saves the result for the record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Calibration.Services;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Methods;
using Privenex.Domain.Probes.Services;
using Privenex.Domain.Repositories;
using MediatR;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    public class UpdateOfflineMethodStereoEstimatesHandler : IRequestHandler<UpdateOfflineMethodStereoEstimates>
    {
        private readonly IOfflineMethod3dRepository _offlineMethod3dRepository;

        public UpdateOfflineMethodStereoEstimatesHandler(IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _offlineMethod3dRepository = offlineMethod3dRepository ??
                                         throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task Handle(UpdateOfflineMethodStereoEstimates request, CancellationToken cancellationToken)
        {
            if (!_offlineMethod3dRepository.Contains(request.MethodName))
            {
                throw new NotSupportedException("The offline method of the specified name does not exist");
            }

            IRecord3dRepository record3DRepository = _offlineMethod3dRepository.CreateRecord3dRepository(request.MethodName);
            var existingEstimates = record3DRepository.LoadStereoEstimateData(request.RecordName);

            // Cast throws if an element is not StereoEstimates. Each merged array holds the new
            // estimates first, then the stored ones at the same index. With no stored data, the
            // new arrays are used as they are.
            var estimateArrays = request.StereoEstimates
                .Cast<StereoEstimates>()
                .Select((item, id) =>
            {
                if (existingEstimates is null)
                {
                    return item.Estimates;
                }

                return item.Estimates.Concat(existingEstimates.Estimates[id]).ToArray();
            });

            // The Select above is lazy and only runs here, when ToArray is called.
            var prunedStereoEstimates = EstimatesPruningService.Prune(estimateArrays.ToArray(),
                request.FirstImageAoIs, request.TemplateSide);

            var stereoEstimateData = new StereoEstimateData(prunedStereoEstimates);
            record3DRepository.SaveStereoEstimateData(request.RecordName, stereoEstimateData);

            // All of the work is synchronous, so an already completed task is returned.
            return Task.CompletedTask;
        }
    }
}
