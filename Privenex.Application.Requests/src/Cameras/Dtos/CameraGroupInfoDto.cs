using System.Collections.Generic;

namespace Privenex.Application.Requests.Cameras.Dtos;

/// <summary>
/// This data represents camera group information collected prior to the engine workflow execution.
/// </summary>
public class CameraGroupInfoDto
{
    #region Constructor

    /// <summary>
    /// The list is kept by reference, so CameraCount and GetCameraIndex reflect later changes to
    /// it.
    /// </summary>
    public CameraGroupInfoDto(IList<string> cameraIds) => _cameraIds = cameraIds;

    #endregion Constructor

    #region Methods

    /// <summary>
    /// Number of cameras currently connected and open.
    /// </summary>
    public int CameraCount => _cameraIds.Count;

    /// <summary>
    /// High-speed capability of the opened camera group.
    /// </summary>
    public bool HasHighSpeedCapability { get; set; }

    /// <summary>
    /// Returns the index of a camera for the given identifier, or -1, if no connected camera of this identifier present.
    /// </summary>
    /// <param name="cameraId"></param>
    /// <returns></returns>
    public int GetCameraIndex(string cameraId) => _cameraIds.IndexOf(cameraId);

    #endregion Methods

    #region Fields

    readonly IList<string> _cameraIds;

    #endregion Fields
}
