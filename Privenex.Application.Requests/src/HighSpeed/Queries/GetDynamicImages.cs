/*
 * Query for the dynamic images at one index, answered with a DisposableList of CameraImageB. The
 * index is stored without a range check.
 */
using GalriNor.Types.Grid;
using GalriNor.Types.Utilities;

using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Queries;

public class GetDynamicImages : IRequest<DisposableList<CameraImageB>>
{
    public GetDynamicImages(int index)
    {
	    Index = index;
    }

	public int Index { get; }
}
