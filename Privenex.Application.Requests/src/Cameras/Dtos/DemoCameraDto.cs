/*
 * Mutable settings of a demo camera fed from an image folder, plus two strings built from them for
 * display.
 */
namespace Privenex.Application.Requests.Cameras.Dtos;

public class DemoCameraDto
{
    public string UniqueCameraId { get; set; }

    public string ImageFileMask { get; set; }

    public string ImageFolder { get; set; }

    public CameraImagesPlayStyleDto PlayStyle { get; set; }

    public int CachedImageCount { get; set; }

    /// <summary>
    /// Any nonzero count, a negative one included, counts as cached.
    /// </summary>
    public bool ImagesCached => CachedImageCount != 0;

    public string BriefDescription =>
        string.Format("{0}; CacheImages={1}", PlayStyle, ImagesCached);

    public string DetailedDescription => $"[{UniqueCameraId}] {ImageFolder}{ImageFileMask}";
}
