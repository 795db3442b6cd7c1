/*
 * Request to delete a 2D method file; it only passes the id to the base.
 */
namespace Privenex.Application.Requests.Methods.Commands;

public class DeleteMethodFile2D : DeleteMethodFileBase
{
	public DeleteMethodFile2D(string methodId) : base(methodId)
	{
	}
}
