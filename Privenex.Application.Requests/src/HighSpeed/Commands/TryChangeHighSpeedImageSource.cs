/*
 * Request that selects the high-speed image source by a recorder index and a segment index, and is
 * answered with a bool. Neither index is range-checked.
 */
using MediatR;

namespace Privenex.Application.Requests.HighSpeed.Commands;

public class TryChangeHighSpeedImageSource : IRequest<bool>
{
    public TryChangeHighSpeedImageSource(int recorderIndex, int segmentIndex)
    {
	    RecorderIndex = recorderIndex;
	    SegmentIndex = segmentIndex;
    }

	public int RecorderIndex { get; }
    public int SegmentIndex { get; }
}
