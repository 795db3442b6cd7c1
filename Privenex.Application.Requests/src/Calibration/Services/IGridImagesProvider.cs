/*
 * Declares a source of camera image sets that are read one at a time through GetNext, each
 * returned as a DisposableList.
 */
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

namespace Privenex.Application.Requests.Calibration.Services
{
    public interface IGridImagesProvider
    {
        int CameraCount { get; }
        bool HasNext { get; }
        DisposableList<CameraImageB> GetNext();
    }
}
