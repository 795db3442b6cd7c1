/*
 * Method configuration that adds a correspondence finding mode to the shared base settings.
 */
namespace Privenex.Application.Requests.Methods.Dtos
{
    public class Method3dConfigDto : MethodConfigDtoBase
    {
        public CorrespondenceFindingModeDto CorrespondenceFindingMode { get; set; }
    }
}
