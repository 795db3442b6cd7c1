/*
 * Flags for issues found in a legacy calibration; each member is a separate bit, so several can be
 * combined in one value, and None (0) means no issue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Privenex.Application.Requests.Resources;

namespace Privenex.Application.Requests.Calibration.Dtos
{
    /// <summary>
    /// [Flags] makes ToString list combined members, e.g. 0x3 prints
    /// "CameraMatrixAndWorkingDistanceIsInvalid, CoordinateSystemLiesInIncorrectPlane".
    /// </summary>
    [Flags]
    public enum LegacyCalibrationIssuesDto
    {
        /// <summary>
        /// Because None is 0, HasFlag(None) is true for every value; test a single issue with
        /// (value &amp; flag) != 0, or compare with None to check for no issues.
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Each Display attribute points to a localized text in Strings, one per bit, so individual
        /// issues in a combined value can be shown separately.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CameraMatrixAndWorkingDistanceIsInvalid))]
        CameraMatrixAndWorkingDistanceIsInvalid                              = 0x1,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CoordinateSystemLiesInIncorrectPlane))]
        CoordinateSystemLiesInIncorrectPlane                                 = 0x2,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CoordinateSystemPoseDecompositionIsInaccurate))]
        CoordinateSystemPoseDecompositionIsInaccurate                        = 0x4,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_ContainsCorrectiveTransform))]
        ContainsCorrectiveTransform                                          = 0x8,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CoordinateSystemMissingUsingDefaultFor3D))]
        CoordinateSystemMissingUsingDefaultFor3D                             = 0x10,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CoordinateSystemIsNotExplicit3D))]
        CoordinateSystemIsNotExplicit3D                                      = 0x20,
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CompositeCalibrationIncorrectScaleCorrectedFor3D))]
        CompositeCalibrationIncorrectScaleCorrectedFor3D                     = 0x40,
        /// <summary>
        /// The highest bit is 0x80, so all eight flags fit in one byte; the next free bit is 0x100.
        /// </summary>
        [Display(ResourceType = typeof(Strings), Name = nameof(Strings.LegacyCalibrationIssues_CalibrationMarkedAsIndependent))]
        CalibrationMarkedAsIndependent                                       = 0x80,
    }
}
