/*
 * A query that carries a method id and a 3D flag, and whose handler returns a read-only list of
 * file info DTOs.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    public class GetAllMethodRecords :  IMethodSpecificRequest<IReadOnlyList<FileInfoDto>>
    {
        public GetAllMethodRecords(string methodId, bool is3D)
        {
            MethodId = methodId;
            Is3D = is3D;
        }

        public string MethodId { get; }

        /// <summary>
        /// Both values are fixed in the constructor and have no setters, so the request's
        /// parameters cannot change after it is created.
        /// </summary>
        public bool Is3D { get; }

    }

}
