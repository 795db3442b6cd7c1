/*
 * Lists the stored records of the open offline method as pairs of record name and record folder.
 * The handler holds a 2D and a 3D offline method repository and picks one per request through
 * Is3D. The chosen repository builds a record repository scoped to the method id, and each record
 * name it finds is paired with its folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Common.Requests;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.PostProcessMeasurement.Queries;
using Privenex.Domain.Common;
using Privenex.Domain.Methods;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Queries
{
    public class GetAllMethodRecordsHandler : IQueueableRequestHandler<GetAllMethodRecords, IReadOnlyList<FileInfoDto>>
    {
        private readonly IDomainApp _app;
        /// <summary>
        /// Both repositories are kept as IOfflineMethodRepository so Handle can switch between them
        /// with one expression.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        public GetAllMethodRecordsHandler(
            IDomainApp app, IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app ?? throw new ArgumentNullException(nameof(app));
            _offlineMethod2dRepository = offlineMethod2dRepository ??
                                         throw new ArgumentNullException(nameof(offlineMethod2dRepository));
            _offlineMethod3dRepository = offlineMethod3dRepository ??
                                         throw new ArgumentNullException(nameof(offlineMethod3dRepository));
        }

        public Task<IReadOnlyList<FileInfoDto>> Handle(GetAllMethodRecords request, CancellationToken cancellationToken)
        {
            // Having no open offline method is treated as an error, not as an empty result.
            if (!request.TryGetOfflineMethodIdentity(_app, out var method))
                throw new InvalidOperationException("Offline method must be open.");

            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            var recordRepository = repository.CreateRecordRepository(method.Id);

            // ToList builds the list eagerly, so the folder lookup for each record runs inside
            // Handle rather than when the caller enumerates the result.
            return Task.FromResult((IReadOnlyList<FileInfoDto>)recordRepository.FindAll()
                .Select(recordName => new FileInfoDto(recordName, recordRepository.GetRecordFolder(recordName)))
                .ToList());
        }
    }
}
