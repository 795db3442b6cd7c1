/*
 * Declares an asynchronous save of a batch of images, whose task has no result.
 */
using GalriNor.Types.Grid;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IDebugImagesStorageService
    {
        Task SaveImagesAsync(IReadOnlyList<ImageB> images);
    }
}
