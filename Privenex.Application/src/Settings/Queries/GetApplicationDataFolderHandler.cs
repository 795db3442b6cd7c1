/*
 * Answers the application data folder query with the DataFolder of the injected file paths
 * service, as an already completed task.
 */
using System.Threading;
using System.Threading.Tasks;
using Privenex.Application.Requests.Settings.Queries;
using Privenex.Domain.Common;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Settings.Queries
{
    public class GetApplicationDataFolderHandler : IQueueableRequestHandler<GetApplicationDataFolder, string>
    {
        private readonly IAppFilePaths _appFilePaths;

        public GetApplicationDataFolderHandler(IAppFilePaths appFilePaths)
        {
            // A null service is rejected here, so Handle never dereferences null.
            _appFilePaths = appFilePaths ?? throw new System.ArgumentNullException(nameof(appFilePaths));
        }

        public Task<string> Handle(GetApplicationDataFolder request, CancellationToken cancellationToken)
        {
            var appDataFolder = _appFilePaths.DataFolder;
            return Task.FromResult(appDataFolder);
        }
    }
}
