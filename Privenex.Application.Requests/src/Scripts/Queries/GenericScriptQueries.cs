using Privenex.Application.Requests.Scripts.Dtos;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Queries {
    /// <summary>
    /// Gets all stored generic scripts.
    /// </summary>
    public class GetAllGenericScripts : IRequest<GenericScriptsDto> {
    }

    /// <summary>
    /// Gets the probe detection script, or null when none is stored.
    /// </summary>
    public class GetProbeDetectionScript : IRequest<GenericScriptDocumentDto> {
    }
}
