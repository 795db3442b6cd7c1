/*
 * Holds a computation range as a reference image index and an end index.
 */
namespace Privenex.Application.Requests.PostProcessMeasurement.Dtos;

public class ComputationRangeDto
{
    public ComputationRangeDto(int referenceIndex, int endIndex)
    {
        ReferenceIndex = referenceIndex;
        EndIndex = endIndex;
    }

    public int ReferenceIndex { get; }

    public int EndIndex { get; }

    /// <summary>
    /// True when the range runs backwards, for example reference 10 and end 3; equal indices count
    /// as forward.
    /// </summary>
    public bool IsDirectionReversed => EndIndex < ReferenceIndex;
}
