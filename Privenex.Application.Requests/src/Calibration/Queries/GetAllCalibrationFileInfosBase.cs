/*
 * Shared MediatR request for listing calibration files as FileInfoDto items. Three flags choose
 * whether invalid files are included and whether camera status and referencing method names are
 * looked up.
 */
using Privenex.Application.Requests.Common.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public abstract class GetAllCalibrationFileInfosBase : IRequest<List<FileInfoDto>>
    {
        /// <summary>
        /// This constructor is protected, so only derived requests can be created.
        /// </summary>
        protected GetAllCalibrationFileInfosBase(bool includeInvalid, bool queryCameraStatus, bool queryMethodNamesReferencingCalibrations)
        {
            IncludeInvalid = includeInvalid;
            QueryCameraStatus = queryCameraStatus;
            QueryMethodNamesReferencingCalibrations = queryMethodNamesReferencingCalibrations;
        }

        public bool IncludeInvalid { get; }

        public bool QueryCameraStatus { get; }

        public bool QueryMethodNamesReferencingCalibrations { get; }
    }
}
