using System.Diagnostics;
using System.IO;
using System.Linq;
using Privenex.Domain;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="OpenLastSavedComputedDataFile"/> handling the request of the measurer application.
    /// </summary>
    public class OpenLastSavedComputedDataFileHandler : IRequestHandler<OpenLastSavedComputedDataFile>
    {
        /// <summary>
        /// An application files paths instance.
        /// </summary>
        private readonly IAppFilePaths _appFilePaths;

        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod2dRepository;

        /// <summary>
        /// A off-line method repository instance.
        /// </summary>
        private readonly IOfflineMethodRepository _offlineMethod3dRepository;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appFilePaths">An application file paths instance.</param>
        public OpenLastSavedComputedDataFileHandler(IAppFilePaths appFilePaths, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // These dependencies are not null-checked here, so a missing one fails only later,
            // inside Handle.
            _appFilePaths = appFilePaths;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        /// <summary>
        /// Opens the last saved computation result file using operating system default program.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(OpenLastSavedComputedDataFile request, CancellationToken cancellationToken)
        {
            var dataSetRepository = request.Is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // Only the first folder returned is opened, so "last" relies on the repository listing
            // the newest computed data folder first.
            var lastDataset = dataSetRepository.GetAllComputedDataFolders(request.MethodName, request.RecordName).FirstOrDefault();
            if (lastDataset is null)
            {
                // No computed data for the record means nothing is opened and no error is
                // reported.
                return Task.CompletedTask;
            }

            // The file name is the method name plus the configured extension, e.g. method "M1"
            // with extension "sig" gives "<folder>\M1.sig".
            var computedDataFileName = Path.Combine(lastDataset, request.MethodName + "." + _appFilePaths.SigmaPointDataFileExtension);
            // Opens the file with its associated program; a missing file or missing association
            // surfaces as an exception from Process.Start.
            Process.Start(computedDataFileName);
            return Task.CompletedTask;
        }
    }
}
