/*
 * MediatR query returning a RetainableList of CameraImageB for the record described by
 * MethodRecordInfoDto, with a flag for 3D methods; it is not method-specific.
 */
using Privenex.Application.Requests.Methods.Dtos;
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Queries;

public class GetFirstImagesFromRecord :IRequest<RetainableList<CameraImageB>>
{
    public MethodRecordInfoDto RecordInfo { get; }
    public bool Is3dMethod { get; }

    public GetFirstImagesFromRecord(MethodRecordInfoDto recordInfo, bool is3dMethod)
    {
        RecordInfo = recordInfo;
        Is3dMethod = is3dMethod;
    }
}
