/*
 * MediatR request with no result that carries new notes text for a method and whether it is 3D;
 * nothing is checked.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class ChangeMethodNotesInFile : IRequest
{
	public ChangeMethodNotesInFile(string methodId, string notes, bool is3dMethod)
	{
		MethodId = methodId;
		Notes = notes;
		Is3dMethod = is3dMethod;
	}

	public string MethodId { get; }
	public string Notes { get; }
	public bool Is3dMethod { get; }
}
