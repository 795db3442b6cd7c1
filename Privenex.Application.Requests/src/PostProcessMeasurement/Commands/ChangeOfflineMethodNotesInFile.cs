/*
 * Immutable MediatR command carrying new notes text for one method and record, both identified by
 * id, with a flag for 3D methods.
 */
using MediatR;

namespace Privenex.Application.Requests.PostProcessMeasurement.Commands;

public class ChangeOfflineMethodNotesInFile : IRequest
{
    public ChangeOfflineMethodNotesInFile(string methodId, string recordId, string notes, bool is3dMethod)
    {
        MethodId = methodId;
        RecordId = recordId;
        Notes = notes;
        Is3dMethod = is3dMethod;
    }

    public string MethodId { get; }

    public string RecordId { get; }

    public string Notes { get; }

    public bool Is3dMethod { get; }
}
