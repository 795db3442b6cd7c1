using System.Diagnostics;
using System.IO;
using Privenex.Domain;
using Privenex.Application.Requests.PostProcessMeasurement.Commands;
using Privenex.Domain.Common;
using Privenex.Domain.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.PostProcessMeasurement.Commands
{
    /// <summary>
    /// A handler <see cref="OpenSavedComputedDataFile"/> handling the request of the measurer application.
    /// </summary>
    public class OpenSavedComputedDataFileHandler : IRequestHandler<OpenSavedComputedDataFile>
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
        /// <param name="offlineMethod2dRepository">A off-line method repository instance.</param>
        /// <param name="offlineMethod3dRepository">A off-line method repository instance.</param>
        public OpenSavedComputedDataFileHandler(IAppFilePaths appFilePaths, IOfflineMethod2dRepository offlineMethod2dRepository, IOfflineMethod3dRepository offlineMethod3dRepository)
        {
            // These dependencies are not null-checked here, so a missing one fails only later,
            // inside Handle.
            _appFilePaths = appFilePaths;
            _offlineMethod2dRepository = offlineMethod2dRepository;
            _offlineMethod3dRepository = offlineMethod3dRepository;
        }

        /// <summary>
        /// Opens the saved computation result file using operating system default program.
        /// </summary>
        /// <param name="request">A request</param>
        /// <param name="cancellationToken">A cancellation token</param>
        /// <returns>A void task.</returns>
        public Task Handle(OpenSavedComputedDataFile request, CancellationToken cancellationToken)
        {
            var dataSetRepository = request.Is3d ? _offlineMethod3dRepository : _offlineMethod2dRepository;
            // Unlike the "last" variant, the dataset is named by the caller, and no existence
            // check is made before opening.
            var recordFolder = dataSetRepository.GetRecordFolder(request.MethodName, request.RecordName);
            var datasetName = request.DatasetName;
            // The path is record folder, dataset name, then method name with the data extension,
            // e.g. "<record>\DS1\M1.sig".
            var computedDataFileName = Path.Combine(recordFolder, datasetName, request.MethodName + "." + _appFilePaths.SigmaPointDataFileExtension);
            // A missing file surfaces as an exception from Process.Start instead of a silent
            // return.
            Process.Start(computedDataFileName);
            return Task.CompletedTask;
        }
    }
}
