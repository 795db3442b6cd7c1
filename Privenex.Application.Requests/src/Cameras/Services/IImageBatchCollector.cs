/*
 * Declares a cancellable wait for a required count of images from the listed cameras. The result
 * nests DisposableLists of camera images, both outer and inner.
 */
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Cameras.Services
{
    public interface IImageBatchCollector
    {
        Task<DisposableList<DisposableList<CameraImageB>>> WaitForImagesAsync(
            IReadOnlyList<string> cameraIds,
            int requiredCount,
            CancellationToken ct);
    }
}
