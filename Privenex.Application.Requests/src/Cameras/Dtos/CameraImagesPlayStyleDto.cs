namespace Privenex.Application.Requests.Cameras.Dtos
{
    /// <summary>
    /// How images taken with the camera shall be played.
    /// </summary>
    public enum CameraImagesPlayStyleDto
    {
        /// <summary>
        /// The two values choose how recorded images are played back.
        /// </summary>
        ThereAndSkip,
        ThereAndBackAgain
    }
}
