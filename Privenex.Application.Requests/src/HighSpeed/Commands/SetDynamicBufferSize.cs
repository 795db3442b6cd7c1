/*
 * Command with no result that sets the dynamic recorder's buffer size. The size is given in
 * megabytes and is not range-checked.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class SetDynamicBufferSize : IRequest
{
    public SetDynamicBufferSize(int bufferSizeMb)
    {
	    BufferSizeMb = bufferSizeMb;
    }

	public int BufferSizeMb { get; }
}
