/*
 * Shared MediatR request for one calibration's CalibrationFileInfoDto, chosen by id. Two flags
 * decide whether camera status and the names of methods referencing it are looked up.
 */
using Privenex.Application.Requests.Calibration.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public abstract class GetCameraCalibrationFileInfoBase : IRequest<CalibrationFileInfoDto>
    {
        protected GetCameraCalibrationFileInfoBase(string calibrationId, bool queryCameraStatus, bool queryMethodNamesReferencingCalibration)
        {
            // A null id throws ArgumentNullException, but an empty string is accepted.
            CalibrationId = calibrationId ?? throw new ArgumentNullException(nameof(calibrationId));
            QueryCameraStatus = queryCameraStatus;
            QueryMethodNamesReferencingCalibration = queryMethodNamesReferencingCalibration;
        }

        public string CalibrationId { get; }

        public bool QueryCameraStatus { get; }

        public bool QueryMethodNamesReferencingCalibration { get; }
    }
}
