using Privenex.Application.Requests.Calibration.Dtos;
using Privenex.Application.Requests.Calibration.Queries;
using Privenex.Domain.Common;
using System.Threading;
using System.Threading.Tasks;
using Utility.QueueableRequest;

namespace Privenex.Application.Calibration.Queries
{
    /// <summary>
    /// Represents the GetSupportedCameraModelFileExtensionsHandler class.
    /// </summary>
    public class GetSupportedCameraModelFileExtensionsHandler : IQueueableRequestHandler<GetSupportedCameraModelFileExtensions, CameraModelFileExtensionsDto>
    {
        #region Fields
        /// <summary>
        /// Unlike the other handlers this dependency is not null-checked, so a null value only
        /// fails when Handle runs.
        /// </summary>
        private readonly IAppFilePaths _appFilePaths;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="GetSupportedCameraModelFileExtensionsHandler"/> instance.
        /// </summary>
        /// <param name="appFilePaths">The app's file paths.</param>
        public GetSupportedCameraModelFileExtensionsHandler(IAppFilePaths appFilePaths)
        {
            // A null value is stored as is and fails later, when Handle reads the extensions.
            _appFilePaths = appFilePaths;
        }
        #endregion

        #region Function members

        /// <summary>
        /// Handles the request.
        /// </summary>
        /// <param name="request">The <see cref="GetSupportedCameraModelFileExtensions"/> request.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>Dto with extensions.</returns>
        public Task<CameraModelFileExtensionsDto> Handle(GetSupportedCameraModelFileExtensions request, CancellationToken cancellationToken)
        {
            // The request carries no data; the result is the camera model extension first and the
            // 2D calibration extension second, in the order the DTO constructor takes them.
            return Task.FromResult(
                new CameraModelFileExtensionsDto(
                    _appFilePaths.CameraModelFileExtension, 
                    _appFilePaths.Calibration2dFileExtension));
        }
        #endregion
    }
}
