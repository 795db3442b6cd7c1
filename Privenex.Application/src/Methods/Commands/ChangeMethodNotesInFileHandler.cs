/*
 * Writes new notes into a stored 2D or 3D realtime method file: it loads the method from the
 * matching repository, replaces its notes and saves it back.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Methods.Commands;
using Privenex.Domain.Repositories;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Methods.Commands
{
    /// <summary>
    /// Handles <see cref="ChangeMethodNotesInFile"/>. No explicit response is returned.
    /// </summary>
    public class ChangeMethodNotesInFileHandler : IQueueableRequestHandler<ChangeMethodNotesInFile>
    {
        /// <summary>
        /// Both repositories are held through the shared base interface, so Handle can pick one and
        /// use the same Load and Save calls.
        /// </summary>
        private readonly IRealtimeMethodRepository _repository2d;
        private readonly IRealtimeMethodRepository _repository3d;

        public ChangeMethodNotesInFileHandler(
            IRealtimeMethod2dRepository repository2d,
            IRealtimeMethod3dRepository repository3d)
        {
            _repository2d = repository2d;
            _repository3d = repository3d;
        }

        public Task Handle(ChangeMethodNotesInFile request, CancellationToken cancellationToken)
        {
            // The request's Is3dMethod flag alone decides the repository; the method open in the
            // application is not consulted.
            var repository = request.Is3dMethod ? _repository3d : _repository2d;

            var method = repository.Load(request.MethodId);
            method.MethodConfig.MethodNotes = request.Notes;
            repository.Save(method);

            return Task.CompletedTask;
        }
    }
}
