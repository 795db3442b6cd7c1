using System.Collections.Generic;
using System.Threading.Tasks;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Requests.PostProcessMeasurement.Services
{
    /// <summary>
    /// Reads the recorded images of an offline method's open record.
    /// </summary>
    public interface IRecordedImagesProvider
    {
        /// <summary>
        /// The images of frame <paramref name="index"/> of the requested cameras; the caller releases them.
        /// </summary>
        Task<RetainableList<CameraImageB>> GetRecordedImages(string methodId, int index, IList<int> requestedCameraIndices);
    }
}
