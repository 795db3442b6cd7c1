/*
 * Query for the file info of an offline method. Flags select 3D or 2D, whether record sizes are
 * queried and whether legacy records are included. It implements IRequest directly rather than the
 * method-scoped interface.
 */
using Privenex.Application.Requests.Methods.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Methods.Queries
{
    public class GetOfflineMethodFileInfo : IRequest<OfflineMethodFileInfoDto>
    {
        public GetOfflineMethodFileInfo(string methodId, bool is3D, bool queryRecordSizes, bool includeLegacyRecords)
        {
            MethodId = methodId;
            Is3D = is3D;
            QueryRecordSizes = queryRecordSizes;
            IncludeLegacyRecords = includeLegacyRecords;
        }

        public string MethodId { get; }
        public bool Is3D { get; }
        public bool QueryRecordSizes { get; }
        public bool IncludeLegacyRecords { get; }
    }
}
