/*
 * Query returning file infos of post-processable methods; its only parameter is the 3D flag, and
 * no method id is needed.
 */
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System.Collections.Generic;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetAllPostProcessableMethodInfos : IRequest<List<OfflineMethodFileInfoDto>>
    {
        public GetAllPostProcessableMethodInfos(bool is3D)
        {
            Is3D = is3D;
        }

        public bool Is3D { get; }
    }
}
