/*
 * Parameterless MediatR query whose response is an IScriptingService.
 */
using Privenex.Application.Requests.Scripts.Services;
using MediatR;

namespace Privenex.Application.Requests.Scripts.Queries {
    public class GetScriptingService : IRequest<IScriptingService>{
    }
}
