/*
 * Lists the record names stored for one offline method. The API method name is turned into a
 * method id, and the helper decides whether it is a 3D method. The matching offline repository
 * then creates a record repository for that id, and its entries are copied into the result.
 */
using Privenex.Application.Common.Helpers;
using Privenex.Application.Requests.Api.Dtos;
using Privenex.Application.Requests.Api.Queries;
using Privenex.Domain.Repositories;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Api.Queries
{
    public class PrivenexListRecordsHandler :
        IApiQueryHandler<PrivenexListRecords, PrivenexRecordList>
    {
        /// <summary>
        /// Both fields use the shared IOfflineMethodRepository type so that the conditional at the
        /// selection step can return either one as a single type.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;
        private readonly MethodRepositoryHelper _repositoryHelper;

        public PrivenexListRecordsHandler(
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository,
            MethodRepositoryHelper repositoryHelper)
        {
            this._offlineMethod2dRepository = offlineMethod2dRepository;
            this._offlineMethod3dRepository = offlineMethod3dRepository;
            this._repositoryHelper = repositoryHelper;
        }

        public Task<PrivenexRecordList> Handle(PrivenexListRecords request, CancellationToken cancellationToken)
        {
            // Null and empty names are both refused before any repository is touched.
            if (string.IsNullOrEmpty(request.MethodName))
            {
                throw new ArgumentException("Method name must be specified.");
            }

            string methodId = _repositoryHelper.GetMethodIdFromApiMethodName(request.MethodName);
            var offlineMethodRepository = _repositoryHelper.Is3dMethod(request.MethodName)
                                              ? _offlineMethod3dRepository
                                              : _offlineMethod2dRepository;
            // A record repository is created for each request from the resolved id, and FindAll's
            // results are copied in the order they are returned.
            var recordRepository = offlineMethodRepository.CreateRecordRepository(methodId);
            var records = recordRepository.FindAll();
            var output = new PrivenexRecordList();
            foreach (var item in records)
            {
                output.RecordNames.Add(item);
            }
            
            return Task.FromResult(output);
        }
    }
}
