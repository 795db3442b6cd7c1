/*
 * Method-scoped query for brief file info about one method and a record. The method id must not be
 * null, while the record name is stored as given and may be null. The 3D flag is carried as well.
 */
using Privenex.Application.Requests.Common.Requests;
using Privenex.Application.Requests.Methods.Dtos;

using MediatR;

using System;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetBriefMethodFileInfo : IMethodSpecificRequest<MethodFileInfoDto>
    {
        public GetBriefMethodFileInfo(string methodId, string recordName, bool is3D)
        {
            MethodId = methodId ?? throw new ArgumentNullException(nameof(methodId));
            RecordName = recordName;
            Is3D = is3D;
        }

        public string MethodId { get; }
        public string RecordName { get; }
        public bool Is3D { get; }
    }
}
