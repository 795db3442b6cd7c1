/*
 * Query for the file info of one real-time method, split into 2D and 3D concrete types so that
 * each can have its own handler. The shared base rejects a null method id.
 */
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Methods.Queries
{
    public abstract class GetRealtimeMethodFileInfo : IRequest<RealtimeMethodFileInfoDto>
    {
        protected GetRealtimeMethodFileInfo(string methodId)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
        }

        public string MethodId { get; }
    }

    public class GetRealtimeMethodFileInfo2D : GetRealtimeMethodFileInfo
    {
        public GetRealtimeMethodFileInfo2D(string methodId) : base(methodId) { }
    }

    public class GetRealtimeMethodFileInfo3D : GetRealtimeMethodFileInfo
    {
        public GetRealtimeMethodFileInfo3D(string methodId) : base(methodId) { }
    }
}
