/*
 * Camera model store with image support, plus an async import from a directory path.
 */
using System.Threading.Tasks;

using Privenex.Domain.Calibrations;

namespace Privenex.Domain.Repositories;

public interface ICameraModelRepository : IImageRepository<CameraModelEntity>
{
    Task ImportFromDirectoryPath(string directoryPath);
}
