using GalriNor.Types.Geometry;

namespace Privenex.Application.Requests.Cameras.Dtos;

/// <summary>
/// Id and names are fixed at construction; resolution, frame rate and search range can be set
/// afterwards.
/// </summary>
public class CameraDescriptionDto : ICameraDescription
{
    #region

    /// <summary>
    /// Creates description for cameras without a product name.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="modelName"></param>
    public CameraDescriptionDto(string id, string modelName)
    {
        // No null checks; either value may be null.
        Id = id;
        ModelName = modelName;
    }

    /// <summary>
    /// Creates description for cameras with a product name.
    /// </summary>
    /// <param name="id">Unique identifier of the camera</param>
    /// <param name="productName"></param>
    /// <param name="modelName"></param>
    public CameraDescriptionDto(string id, string productName, string modelName)
        : this(id, modelName)
    {
        // Left null when the two-argument constructor is used.
        ProductName = productName;
    }

    #endregion

    #region Properties

    public string Id { get; }

    public string ProductName { get; }

    public string ModelName { get; }

    public Size2I MinResolution { get; set; }

    public Size2I MaxResolution { get; set; }

    /// <summary>
    /// MinFps and MaxFps are not checked against each other here.
    /// </summary>
    public double MinFps { get; set; }

    public double MaxFps { get; set; }

    /// <summary>
    /// Indicates, whether the camera is a lead camera, which drives other cameras of a group.
    /// An empty group contains no lead cameras.
    /// </summary>
    public bool IsMasterCamera { get; set; }

    /// <summary>
    /// Default search range.
    /// </summary>
    public Range2D CircleSizeRangePx { get; set; }

    #endregion
}
