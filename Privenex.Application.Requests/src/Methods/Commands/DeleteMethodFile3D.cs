/*
 * Request to delete a 3D method file; it only passes the id to the base.
 */
namespace Privenex.Application.Requests.Methods.Commands;

public class DeleteMethodFile3D : DeleteMethodFileBase
{
	public DeleteMethodFile3D(string methodId) : base(methodId)
	{
	}
}
