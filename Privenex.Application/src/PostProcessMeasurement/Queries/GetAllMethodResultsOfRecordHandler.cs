/*
 * Returns the names of the results folders stored for the record that the open offline method is
 * working on. It picks the 2D or 3D offline method repository from Is3D, creates a record
 * repository for the method id and asks it for all results folder names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetAllMethodResultsOfRecordHandler : IQueueableRequestHandler<GetAllMethodResultsOfRecord, IReadOnlyList<string>>
    {
        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public GetAllMethodResultsOfRecordHandler(
            IDomainApp app, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        public Task<IReadOnlyList<string>> Handle(GetAllMethodResultsOfRecord request,
            CancellationToken cancellationToken)
        {
            // Throws when no offline method matches, so callers must open one first.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Offline method must be open.");

            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(method.Id);

            // The record name comes from the open method, not from the request, and ToList
            // materializes the names before they are returned.
            return Task.FromResult((IReadOnlyList<string>)recordRepository.GetAllResultsFolderNames(method.RecordName).ToList());
        }
    }
}
