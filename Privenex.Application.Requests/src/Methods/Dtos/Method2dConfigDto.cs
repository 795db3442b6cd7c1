/*
 * Concrete method configuration that adds no members to MethodConfigDtoBase.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class Method2dConfigDto : MethodConfigDtoBase
    {
    }
}
