/*
 * MediatR request with no data or result that asks for temporary recorded data to be deleted.
 */
using MediatR;

namespace Privenex.Application.Requests.Methods.Commands;

public class DeleteTemporaryRecordedData : IRequest
{
	public DeleteTemporaryRecordedData()
	{
	}
}
