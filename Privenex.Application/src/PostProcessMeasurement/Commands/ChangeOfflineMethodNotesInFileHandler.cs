namespace Privenex.Application.PostProcessMeasurement.Commands
{
    using System.Threading;
    using System.Threading.Tasks;
    using Domain.Repositories;
    using Requests.PostProcessMeasurement.Commands;
    using Utility.QueueableRequest;

    /// <summary>Handles changing notes of specific post-processed record.</summary>
    public class ChangeOfflineMethodNotesInFileHandler :
        IQueueableRequestHandler<ChangeOfflineMethodNotesInFile>
    {
        private readonly IOfflineMethodRepository _repository2d;
        private readonly IOfflineMethodRepository _repository3d;

        // ---- Constructors ----------------

        public ChangeOfflineMethodNotesInFileHandler(
            IOfflineMethod2dRepository repository2d,
            IOfflineMethod3dRepository repository3d)
        {
            _repository2d = repository2d;
            _repository3d = repository3d;
        }

        // ---- Public methods ----------------

        /// <summary>Handles the request.</summary>
        /// <param name="request">Request to be handled, provided by framework.</param>
        /// <param name="cancellationToken">Cancellation token, provided by framework.</param>
        /// <returns>The task object representing the asynchronous operation.</returns>
        public Task Handle(ChangeOfflineMethodNotesInFile request, CancellationToken cancellationToken)
        {
            // The repository is picked by the 3D flag; picking the wrong one would look up the
            // record among the other method kind.
            var repository = (request.Is3dMethod ? _repository3d : _repository2d).CreateRecordRepository(
                request.MethodId);
            // The record is loaded from file, edited and saved back. This works on the stored
            // record, not on the open method.
            var method = repository.Load(request.RecordId);
            method.MethodConfig.MethodNotes = request.Notes;
            // The whole method is saved, not only its notes.
            repository.Save(method);
            return Task.CompletedTask;
        }
    }
}
