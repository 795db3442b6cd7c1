/*
 * MediatR request with no parameters, answered with a list of camera model file infos.
 */
using Privenex.Application.Requests.Common.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Calibration.Queries
{
    public class GetAllCameraModelFileInfos : IRequest<List<FileInfoDto>>
    {
        public GetAllCameraModelFileInfos()
        {
        }
    }
}
