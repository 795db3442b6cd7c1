/*
 * Queries for real-time method file infos, split into a 2D and a 3D concrete type instead of a
 * flag, so that each type can be dispatched to its own handler. The abstract base carries only
 * whether the camera status should also be queried.
 */
using Privenex.Application.Requests.Common.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public abstract class GetAllRealtimeMethodInfos : IRequest<List<FileInfoDto>>
    {
        protected GetAllRealtimeMethodInfos(bool queryCameraStatus)
        {
            QueryCameraStatus = queryCameraStatus;
        }

        public bool QueryCameraStatus { get; }
    }

    public class GetAllRealtimeMethodInfos2D : GetAllRealtimeMethodInfos
    {
        public GetAllRealtimeMethodInfos2D(bool queryCameraStatus) : base(queryCameraStatus) { }
    }

    public class GetAllRealtimeMethodInfos3D : GetAllRealtimeMethodInfos
    {
        public GetAllRealtimeMethodInfos3D(bool queryCameraStatus) : base(queryCameraStatus) { }
    }
}
