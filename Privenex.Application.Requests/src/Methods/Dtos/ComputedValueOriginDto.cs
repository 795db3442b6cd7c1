/*
 * Lists where a computed value comes from; Probe is the default, value 0.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public enum ComputedValueOriginDto
{
    Probe,
    Input,
    FrameInfo,
    CustomValueScript,
    SpectrumValue
}
