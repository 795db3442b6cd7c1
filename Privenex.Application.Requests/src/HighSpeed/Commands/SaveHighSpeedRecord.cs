/*
 * Command with no result that asks for a range of the high-speed recording to be saved under a
 * record name, for one method, in 2D or 3D form. It also carries a progress dialog that the
 * handler can report to. None of the five arguments is null-checked or range-checked.
 */
using GalriNor.Types.Geometry;

using MediatR;

using Utils.Wpf.Interfaces.Dialogs;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class SaveHighSpeedRecord : IRequest
{
    public SaveHighSpeedRecord(string methodId, string recordName, bool is3D, IntegerRange recordRange, IProgressDialog progressDialog)
    {
	    MethodId = methodId;
	    RecordName = recordName;
	    Is3D = is3D;
	    RecordRange = recordRange;
	    ProgressDialog = progressDialog;
    }

	public string MethodId { get; }
	public string RecordName { get; }
    public bool Is3D { get; }
    public IntegerRange RecordRange { get; }
    public IProgressDialog ProgressDialog { get; }
}
