/*
 * Creates reference probe DTOs of a requested subtype, with is3d choosing the 3D form.
 */
namespace Privenex.Application.Requests.Methods.Dtos;

public interface IReferenceProbeDtoFactory
{
    T Create<T>(bool is3d)
        where T : ReferenceProbeDto;
}
