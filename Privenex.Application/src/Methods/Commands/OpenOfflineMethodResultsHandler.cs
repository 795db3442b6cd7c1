/*
 * Opens the saved results of one record of an offline method as the app's current method. It
 * requires that no method is open and picks the 2D or 3D offline repository from the request. The
 * results are loaded through that method's record repository. The loaded object is handed to the
 * app, and a notification naming the method and its dimension is published.
 */
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Application.Requests.Methods.Notifications;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using Privenex.Infrastructure;
using System;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;
using Utils.Logger;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles open results folder.
    /// </summary>
    public class OpenOfflineMethodResultsHandler : IQueueableRequestHandler<OpenOfflineMethodResultsCommand>
    {
        private static readonly ILogger Log = LogManager.GetLogger(typeof(OpenOfflineMethodResultsHandler));

        private readonly IDomainApp _app;
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>
        /// Constructor for <see cref="OpenOfflineMethodResultsHandler" />.
        /// </summary>
        public OpenOfflineMethodResultsHandler(
            IDomainApp app,
            IOfflineMethod2dRepository offlineMethod2dRepository,
            IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            _app = app;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }


        /// <inheritdoc />
        public Task Handle(OpenOfflineMethodResultsCommand request, CancellationToken cancellationToken)
        {
            Log.Info($"Opening results '{request.ResultsName}' of record '{request.RecordName}' in method '{request.MethodName}'...");

            // Only one method can be open at a time, so the current one must be closed first.
            if (_app.Method != null)
                throw new InvalidOperationException("Currently open method must be closed before.");

            var repository = request.Is3D ? _offlineMethod3dRepository : _offlineMethod2dRepository;

            // `LoadResults` returns the method object that is opened directly. The record and
            // results names come straight from the request.
            var method = repository.CreateRecordRepository(request.MethodName).LoadResults(request.RecordName, request.ResultsName);

            _app.OpenMethod(method);

            // Published only after the app has opened the method. It carries the method name and
            // dimension, not the record or results names.
            EventNotifier.Publish(new OfflineMethodResultsOpenedNotification(request.MethodName, request.Is3D));

            return Task.CompletedTask;
        }
    }
}
