/*
 * A query that carries a method id and a 3D flag, and whose handler returns a read-only list of
 * strings.
 */
using System.Collections.Generic;
using Privenex.Application.Requests.Common.Dtos;
using Privenex.Application.Requests.Common.Requests;
using MediatR;
using Utility.QueueableRequest;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries
{
    /// <summary>
    /// The constructor has the same shape as GetAllMethodRecords, but this query's response is
    /// plain strings rather than file info DTOs.
    /// </summary>
    public class GetAllMethodResultsOfRecord : IMethodSpecificRequest< IReadOnlyList<string>>
    {
        public GetAllMethodResultsOfRecord(string methodId, bool is3D)
        {
            MethodId = methodId;
            Is3D = is3D;
        }

        public string MethodId { get; }
        
        public bool Is3D { get; }

    }

}
