/*
 * Classifies a set of camera-type flags as high-speed or not.
 */
namespace Privenex.Application.Requests.Cameras.Dtos;

public static class CameraTypesDtoExtensions
{
    #region Methods

    /// <summary>
    /// True when types contains at least one of the four listed flags; any other flags set
    /// alongside do not change the result.
    /// </summary>
    public static bool IsHighSpeed(this CameraTypesDto types)
    {
        return types.HasFlag(CameraTypesDto.ISpeed7) || types.HasFlag(CameraTypesDto.PhantomCamera)
               || types.HasFlag(CameraTypesDto.PhotronCamera) || types.HasFlag(CameraTypesDto.PelvevoCamera);
    }

    #endregion Methods
}
