/*
 * Outcome of importing a camera model; Ok has no Display attribute, while the two failures carry
 * localized messages from Strings.
 */
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    public enum ImportCameraModelResultDto
    {
        Ok,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.CameraModel_NameAlreadyExists))]
        NameAlreadyExists,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.CameraModel_NotSupportedFileExtension))]
        NotSupportedFile,
    }
}
