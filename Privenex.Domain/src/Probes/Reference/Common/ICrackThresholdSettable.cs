/*
 * Sets a crack threshold, absolute or not, with a required first decimal value and an optional
 * second one.
 */
namespace Privenex.Domain.Probes.Reference.Common;

public interface ICrackThresholdSettable : IApiSettable
{
    void SetThreshold(bool isAbsolute, decimal threshold0, decimal? threshold1);
}
