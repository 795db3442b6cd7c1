/*
 * Holds one computed result, possibly averaged, tared or triggered; it counts as errored exactly
 * when ErrorMessage is non-null.
 */
namespace Privenex.Application.Requests.Measurement.Dtos
{
    public struct ComputedValueDto
    {
        public bool IsErrored => ErrorMessage != null;

        public bool IsAveraged;
        public bool IsTared;
        public bool IsTriggered;
        public double? Value;
        public string ErrorMessage;
    }
}
